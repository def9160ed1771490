/*
 * Holds pending model load requests and hands out the one with the highest priority. AddNewRequest
 * stages requests in _newRequests under that list's own lock, and TryGetRequest moves them into
 * _requests, drops canceled ones, refreshes priorities and removes the winner. Cancellation works
 * by id: CancelAllRequests records a fresh id, and every request with a smaller id counts as
 * canceled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Caldatra.VroidSdk
{
    public class RequestQueue
    {
        private readonly IdGenerator _idGenerator = new IdGenerator();
        /// <summary>
        /// -1 is below every generated id (the first is 2), so nothing counts as canceled until
        /// CancelAllRequests is called.
        /// </summary>
        private long _lastCancelId = -1;

        private readonly List<Request> _requests = new List<Request>();
        private readonly List<Request> _newRequests = new List<Request>();

        public const float LowestPriority = 0.0f;
        public const float HighestPriority = float.MaxValue;

        /// <summary>
        /// Carries a reference back to its queue so that a running task can check cancellation
        /// itself.
        /// </summary>
        public class Request
        {
            public long RequestId;
            public string LicenseId;
            public bool Optimized;
            public Action<GameObject>? OnSuccess;
            public Action<float>? OnProgress;
            public Action<ModelLoadFailException>? OnFailed;

            public Func<float>? OnUpdatePriority;
            public float Priority;

            public RequestQueue? RequestQueue;
            internal bool IsCanceled => RequestQueue!.IsCanceled(this);
        }

        public void AddNewRequest(string licenseId, bool optimized, Action<GameObject>? onSuccess, Action<float>? onProgress, Action<ModelLoadFailException>? onFailed, Func<float>? onUpdatePriority, float priority)
        {
            AddNewRequest(new Request
            {
                RequestId = _idGenerator.GenerateNewId(),
                LicenseId = licenseId,
                Optimized = optimized,
                OnSuccess = onSuccess,
                OnProgress = onProgress,
                OnFailed = onFailed,
                OnUpdatePriority = onUpdatePriority,
                Priority = priority,
                RequestQueue = this,
            });
        }

        /// <summary>
        /// After the first entry, each new request goes to the front: A, B and C added in turn are
        /// staged as C, B, A, and that order decides ties in priority.
        /// </summary>
        private void AddNewRequest(Request request)
        {
            lock (_newRequests)
            {
                if (_newRequests.Count > 0)
                {
                    _newRequests.Insert(0, request);
                }
                else
                {
                    _newRequests.Add(request);
                }
            }
        }

        /// <summary>
        /// Ids given out before this call are smaller than the recorded id and ids given out after
        /// it are larger, so later requests run normally.
        /// </summary>
        public void CancelAllRequests()
        {
            _lastCancelId = _idGenerator.GenerateNewId();
        }

        private bool IsCanceled(long requestId)
        {
            return requestId < _lastCancelId;
        }

        private bool IsCanceled(Request request)
        {
            return IsCanceled(request.RequestId);
        }

        /// <summary>
        /// Returns false when the queue is empty or every request was canceled; canceled requests
        /// get OnFailed with "Canceled" while the lock is held.
        /// </summary>
        internal bool TryGetRequest(out Request? request)
        {
            lock (_requests)
            {
                lock (_newRequests)
                {
                    if (_newRequests.Count > 0)
                    {
                        foreach (var newRequest in _newRequests)
                        {
                            _requests.Add(newRequest);
                        }

                        _newRequests.Clear();
                    }
                }
            }

            lock (_requests)
            {
                if (_requests.Count == 0)
                {
                    request = null;
                    return false;
                }

                // キャンセルされたリクエストを破棄する
                for (var i = _requests.Count - 1; i >= 0; i--)
                {
                    var r = _requests[i];
                    if (IsCanceled(r))
                    {
                        // Walking from the end keeps RemoveAt from shifting entries not yet
                        // visited.
                        _requests.RemoveAt(i);
                        r.OnFailed?.Invoke(new ModelLoadFailException("Canceled"));
                    }
                }

                if (_requests.Count == 0)
                {
                    request = null;
                    return false;
                }
                
                // 存在する全てのリクエストの優先度を更新する
                for (var i = 0; i < _requests.Count; i++)
                {
                    var r = _requests[i];
                    if (r.OnUpdatePriority != null)
                    {
                        // Priority callbacks run on every call and under the lock, so a request's
                        // priority can change while it waits.
                        r.Priority = r.OnUpdatePriority!.Invoke();
                    }
                }

                // 優先度が一番高いリクエストを取り出す
                var maxPriorityIndex = 0;
                var maxPriority = _requests[maxPriorityIndex].Priority;
                for (var i = 1; i < _requests.Count; i++)
                {
                    var p = _requests[i].Priority;
                    // The strict comparison keeps the earliest index on ties; e.g. priorities 1,
                    // 3, 3 pick index 1.
                    if (p > maxPriority)
                    {
                        maxPriorityIndex = i;
                        maxPriority = p;
                    }
                }

                var highestPriorityRequest = _requests[maxPriorityIndex];
                _requests.RemoveAt(maxPriorityIndex);
                request = highestPriorityRequest;

                return true;
            }
        }
    }
}
