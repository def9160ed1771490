using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;

namespace IwSdk.Common
{
    /// <summary>
    /// 別スレッドでファイルを読み書きする。頼まれた順に一つずつ処理し、終わったものは
    /// Poll を呼んだスレッド(メインスレッド)でコールバックに返す
    /// </summary>
    public class ThreadFileLoader
    {
        /// <summary>
        /// 処理の結果。成功は OK(NONE も同じ)、失敗はすべて NG(ファイルが無いときも同じ値)
        /// </summary>
        public enum Reason
        {
            OK = 0,
            NONE = OK,
            NG = 1,
            NotFound = NG,
            NOT_EXIST_IN_PERSISTENT_DATA_PATH = NG,
        }

        /// <summary>
        /// 処理が終わったときのコールバック。result は読んだデータ(保存のときは保存したデータ)
        /// </summary>
        public delegate void DoneDelegate(string fileName, string filePath, byte[] result, Reason reason, ulong seqId, CallbackContext context);

        /// <summary>
        /// 1 つの読み書き
        /// </summary>
        public class Job
        {
            public ulong seqId;
            public bool isSave;
            public string fileName;
            public string filePath;
            public byte[] data;
            public Reason reason = Reason.NG;
            public DoneDelegate callback;
            public CallbackContext context;
        }

        private readonly object lockObj = new object();
        private readonly ConcurrentQueue<Job> finished = new ConcurrentQueue<Job>();
        private Task chain = Task.FromResult(0);
        private ulong seqId;

        /// <summary>
        /// 読み込みを頼む。戻り値は処理の番号
        /// </summary>
        public ulong StartLoad(string fileName, string folderName, DoneDelegate callback, CallbackContext context = null)
        {
            return Enqueue(new Job { fileName = fileName, filePath = Path.Combine(folderName, fileName), callback = callback, context = context });
        }

        /// <summary>
        /// 保存を頼む。フォルダーが無ければ作る。戻り値は処理の番号
        /// </summary>
        public ulong StartSave(string fileName, string folderName, byte[] saveArray, DoneDelegate callback, CallbackContext context = null)
        {
            return Enqueue(new Job { isSave = true, fileName = fileName, filePath = Path.Combine(folderName, fileName), data = saveArray, callback = callback, context = context });
        }

        /// <summary>
        /// 終わった処理ごとに onFinished と、その処理のコールバックを呼ぶ
        /// </summary>
        public void Poll(Action<Job> onFinished = null)
        {
            Job job;
            while (finished.TryDequeue(out job))
            {
                onFinished?.Invoke(job);
                job.callback?.Invoke(job.fileName, job.filePath, job.data, job.reason, job.seqId, job.context);
            }
        }

        private ulong Enqueue(Job job)
        {
            lock (lockObj)
            {
                job.seqId = ++seqId;
                chain = chain.ContinueWith(_ => Execute(job), TaskScheduler.Default);
                return job.seqId;
            }
        }

        private void Execute(Job job)
        {
            try
            {
                if (job.isSave)
                {
                    Save(job.filePath, job.data);
                    job.reason = Reason.OK;
                }
                else if (File.Exists(job.filePath))
                {
                    job.data = File.ReadAllBytes(job.filePath);
                    job.reason = Reason.OK;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarningFormat("ThreadFileLoader: {0} {1}", job.filePath, e.Message);
                job.reason = Reason.NG;
                if (!job.isSave)
                {
                    job.data = null;
                }
            }
            finished.Enqueue(job);
        }

        /// <summary>
        /// data を filePath に書く。フォルダーが無ければ作る
        /// </summary>
        public static void Save(string filePath, byte[] data)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllBytes(filePath, data ?? new byte[0]);
        }
    }
}
