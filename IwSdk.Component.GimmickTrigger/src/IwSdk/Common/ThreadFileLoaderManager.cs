/*
 * Gives the game a file queue. Enqueue stamps each job with the next sequence id and puts it on
 * waitList_ under lock_. One background thread, started by the first Enqueue, takes jobs in order
 * and moves each finished one to doneList_. Update on the main thread drains doneList_ and calls
 * each job's callback. wake_ lets the worker sleep between jobs, and OnDestroy stops it through
 * quit_.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace IwSdk.Common
{
    /// <summary>
    /// Runs file jobs (ThreadFileLoader) one after another on a worker thread and hands each
    /// result to its DoneDelegate on the main thread (in Update). Block* calls do the work at
    /// once on the caller's thread.
    /// </summary>
    public class ThreadFileLoaderManager : MonoBehaviour
    {
        //--------------------------------------------------------------
        public bool developSwitch_ = false;         //開発表示

        /// <summary>
        /// Both queues are touched by the worker and the main thread, so every access goes through
        /// lock_.
        /// </summary>
        readonly Queue<ThreadFileLoader> waitList_ = new Queue<ThreadFileLoader>();
        readonly Queue<ThreadFileLoader> doneList_ = new Queue<ThreadFileLoader>();
        readonly object lock_ = new object();
        /// <summary>
        /// An AutoResetEvent keeps a Set that arrives while the worker is busy, so a job queued
        /// then is still picked up on the next pass.
        /// </summary>
        readonly AutoResetEvent wake_ = new AutoResetEvent(false);
        Thread thread_ = null;
        volatile bool quit_ = false;
        /// <summary>
        /// Pre-incremented, so queued jobs are numbered from 1 and never share the 0 that the Block
        /// calls use.
        /// </summary>
        ulong seqId_ = 0;

        //--------------------------------------------------------------
        public static GameObject CreateThreadFileLoaderManager()
        {
            var obj = new GameObject("ThreadFileLoaderManager");
            obj.AddComponent<ThreadFileLoaderManager>();
            return obj;
        }

        //--------------------------------------------------------------
        public static string GetBinaryFilePath()
        {
            return Application.persistentDataPath + "/Binary/";
        }

        //--------------------------------------------------------------
        public static string GetSettingFilePath()
        {
            return Application.persistentDataPath + "/Setting/";
        }

        //--------------------------------------------------------------
        public static void InitializeDirectoryCheck()
        {
            // CreateDirectory does nothing for a folder that already exists, so this can run at
            // every start.
            Directory.CreateDirectory(GetBinaryFilePath());
            Directory.CreateDirectory(GetSettingFilePath());
        }

        //--------------------------------------------------------------
        // キャッシュフォルダを消す（指定がなければバイナリのキャッシュ）
        public static void DeleteCacheFolder(string folderPath = null)
        {
            var path = folderPath ?? GetBinaryFilePath();
            if (Directory.Exists(path))
            {
                // Recursive: removes the folder with all its files and subfolders.
                Directory.Delete(path, true);
            }
        }

        //--------------------------------------------------------------
        public string DumpString
        {
            get
            {
                lock (lock_)
                {
                    return "ThreadFileLoader wait:" + waitList_.Count + " done:" + doneList_.Count + "\n";
                }
            }
        }

        //--------------------------------------------------------------
        public ulong StartLoad(string fileName, string folderName, ThreadFileLoader.DoneDelegate callback, CallbackContext context = null)
        {
            return Enqueue(ThreadFileLoader.Mode.Load, fileName, folderName, null, callback, context);
        }

        //--------------------------------------------------------------
        public ulong StartSave(string fileName, string folderName, byte[] saveArray, ThreadFileLoader.DoneDelegate callback = null, CallbackContext context = null)
        {
            return Enqueue(ThreadFileLoader.Mode.Save, fileName, folderName, saveArray, callback, context);
        }

        //--------------------------------------------------------------
        public ulong Delete(string fileName, string folderName)
        {
            // Passes no callback, so the caller learns nothing of the result; the returned id only
            // tells the job apart.
            return Enqueue(ThreadFileLoader.Mode.Delete, fileName, folderName, null, null, null);
        }

        //--------------------------------------------------------------
        // その場で読む。なければnull
        public byte[] BlockLoad(string fileName, string folderName)
        {
            // Runs on the calling thread and bypasses both queues, so it does not wait behind jobs
            // already queued.
            var job = new ThreadFileLoader(0, ThreadFileLoader.Mode.Load, fileName, folderName, null, null, null);
            job.Execute();
            // Null covers both a missing file and a read error; an existing empty file gives an
            // empty array.
            return job.Result == ThreadFileLoader.Reason.OK ? job.Data : null;
        }

        //--------------------------------------------------------------
        public bool BlockSave(string fileName, string folderName, byte[] saveArray)
        {
            var job = new ThreadFileLoader(0, ThreadFileLoader.Mode.Save, fileName, folderName, saveArray, null, null);
            job.Execute();
            return job.Result == ThreadFileLoader.Reason.OK;
        }

        //--------------------------------------------------------------
        ulong Enqueue(ThreadFileLoader.Mode mode, string fileName, string folderName, byte[] data, ThreadFileLoader.DoneDelegate callback, CallbackContext context)
        {
            lock (lock_)
            {
                ++seqId_;
                waitList_.Enqueue(new ThreadFileLoader(seqId_, mode, fileName, folderName, data, callback, context));
                // The worker is created on the first job and then kept for the life of this
                // component.
                if (thread_ == null)
                {
                    thread_ = new Thread(Run) { IsBackground = true, Name = "ThreadFileLoader" };
                    thread_.Start();
                }
            }
            // Signalled after the lock is left, so the woken worker can take the lock at once.
            wake_.Set();
            return seqId_;
        }

        //--------------------------------------------------------------
        void Run()
        {
            // quit_ is volatile so the worker sees OnDestroy's write; jobs still waiting when it
            // turns true are left unrun.
            while (!quit_)
            {
                ThreadFileLoader job = null;
                lock (lock_)
                {
                    if (0 < waitList_.Count)
                    {
                        job = waitList_.Dequeue();
                    }
                }
                if (job == null)
                {
                    // The 100 ms timeout makes the loop recheck quit_ and the queue even if no
                    // signal comes.
                    wake_.WaitOne(100);
                    continue;
                }
                job.Execute();
                // The job runs outside the lock, so the main thread can keep queuing and draining
                // while the disk work goes on.
                lock (lock_)
                {
                    doneList_.Enqueue(job);
                }
            }
        }

        //--------------------------------------------------------------
        private void Update()
        {
            while (true)
            {
                ThreadFileLoader job;
                lock (lock_)
                {
                    // Drains every finished job in one frame; an empty queue ends the loop.
                    if (doneList_.Count == 0)
                    {
                        break;
                    }
                    job = doneList_.Dequeue();
                }
                // Invoked after the lock is released, so a callback may start new jobs, and it
                // runs on the main thread where Unity APIs can be used.
                job.Done?.Invoke(job.FileName, job.FilePath, job.Data, job.Result, job.SeqId, job.Context);
            }
        }

        //--------------------------------------------------------------
        private void OnDestroy()
        {
            // Set wakes a waiting worker so it sees quit_ at once instead of after the timeout.
            quit_ = true;
            wake_.Set();
        }
    }
}
