/*
 * Carries one file job from construction to its callback: the constructor fixes the path, Execute
 * does the disk work and records Result and Data, and the caller then reads those properties.
 * Execute never lets an exception out, so every failure shows only through Result.
 */
using System;
using System.IO;

namespace IwSdk.Common
{
    /// <summary>
    /// One file job (load, save or delete) run off the main thread by ThreadFileLoaderManager.
    /// The result comes back through DoneDelegate on the main thread.
    /// </summary>
    public class ThreadFileLoader
    {
        //--------------------------------------------------------------
        // 結果。NONEは失敗なし(OK)、NOT_EXIST_IN_PERSISTENT_DATA_PATHはファイルなし(NotFound)
        public enum Reason
        {
            /// <summary>
            /// NONE and NOT_EXIST_IN_PERSISTENT_DATA_PATH share the values of OK and NotFound, so a
            /// check against either name gives the same answer.
            /// </summary>
            OK,
            NG,
            NotFound,
            NONE = OK,
            NOT_EXIST_IN_PERSISTENT_DATA_PATH = NotFound,
        }

        public enum Mode
        {
            Load,
            Save,
            Delete,
        }

        //--------------------------------------------------------------
        public delegate void DoneDelegate(string fileName, string filePath, byte[] result, Reason reason, ulong seqId, CallbackContext context);

        //--------------------------------------------------------------
        public ulong SeqId { get; }
        public Mode JobMode { get; }
        public string FileName { get; }
        public string FilePath { get; }
        public byte[] Data { get; private set; }
        /// <summary>
        /// Stays NG until Execute finishes, so a job read before it has run reports failure.
        /// </summary>
        public Reason Result { get; private set; } = Reason.NG;
        public DoneDelegate Done { get; }
        public CallbackContext Context { get; }

        //--------------------------------------------------------------
        public ThreadFileLoader(ulong seqId, Mode mode, string fileName, string folderName, byte[] data, DoneDelegate done, CallbackContext context)
        {
            SeqId = seqId;
            JobMode = mode;
            FileName = fileName;
            // Null parts count as empty; for example folder "Setting" and file "a.dat" give
            // "Setting/a.dat" where the separator is '/'.
            FilePath = Path.Combine(folderName ?? "", fileName ?? "");
            Data = data;
            Done = done;
            Context = context;
        }

        //--------------------------------------------------------------
        // ファイル処理を実行する（ワーカースレッドから）
        public void Execute()
        {
            try
            {
                switch (JobMode)
                {
                    case Mode.Load:
                        // A missing file gives NotFound with null Data, and the early return keeps
                        // Result from being set to OK below.
                        if (!File.Exists(FilePath))
                        {
                            Data = null;
                            Result = Reason.NotFound;
                            return;
                        }
                        Data = File.ReadAllBytes(FilePath);
                        break;
                    case Mode.Save:
                        var dir = Path.GetDirectoryName(FilePath);
                        if (!string.IsNullOrEmpty(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        // Null Data writes an empty file rather than failing.
                        File.WriteAllBytes(FilePath, Data ?? new byte[0]);
                        break;
                    case Mode.Delete:
                        // Deleting a file that is not there still ends as OK.
                        if (File.Exists(FilePath))
                        {
                            File.Delete(FilePath);
                        }
                        break;
                }
                Result = Reason.OK;
            }
            catch (Exception)
            {
                // Any I/O error, such as a denied access, ends here as NG; Data keeps whatever it
                // held before the failing step, so Result must be checked first.
                Result = Reason.NG;
            }
        }
    }
}
