/*
 * Batches outgoing server requests and routes the replies back to per-request handlers. Callers
 * build a Request with NewRequest and queue it with Call. LateUpdate feeds frame time to
 * UpdateSend. Once 0.1 s has built up while anything is queued, UpdateSend moves the whole queue
 * into one SendContext and starts the CO_SendAndReceive coroutine. That coroutine registers each
 * request in runningRequests under its UniqueKey, posts them all as one JSON form field and hands
 * the reply to DispatchResponse, which finds each returned entry's Request by rebuilding the same
 * key. A batch whose error mentions a timeout is resent up to three more times; other failures
 * raise OnError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    public class NetCommunicator : MonoBehaviour
    {
        public const string kSERVER_URL = "";

        #region Shared Instance
        protected static NetCommunicator _shared;
        public static NetCommunicator Shared { get { return _shared; } }
        /// <summary>
        /// Each new instance replaces the shared one and destroys the previous component at once,
        /// so Shared refers to the most recently awakened instance.
        /// </summary>
        void Awake()
        {
            if (_shared != null)
            {
                DestroyImmediate(_shared);
            }

            _shared = this;
        }
        #endregion

        #region Unity Main
        void Start()
        {

        }

        /// <summary>
        /// Sending runs from LateUpdate, so requests queued during any Update of the same frame
        /// count toward the current send timer.
        /// </summary>
        void LateUpdate()
        {
            UpdateSend(Time.deltaTime);
        }
        #endregion

        #region Types
        /// <summary>
        /// Identifies one request by action, tag ID and a static counter, and carries its send and
        /// response handlers. Two contexts are equal when their UniqueKey strings match. For
        /// example, action "Login", tag "btn" and index 7 give "Login.btn@7".
        /// </summary>
        public class RequestContext : IClosable, IEquatable<RequestContext>
        {
            #region Fields
            protected static long _index;
            protected long requestIndex;

            protected string sessionKey;
            protected string action;
            protected string tagId;

            public event RequestDelegate OnSend;
            public event ResponseDelegate OnResponse;
            #endregion

            #region Instantiation
            internal RequestContext(string session_key, string action, string id, RequestDelegate on_send_func, ResponseDelegate on_response_func)
            {
                this.sessionKey = session_key;
                this.action = action;
                this.tagId = id;

                // Pre-increments the static counter, so the first context gets index 1 and later
                // ones larger numbers. This keeps keys distinct even when the action and tag
                // repeat.
                this.requestIndex = RequestContext._index = RequestContext._index + 1;

                OnSend = null;
                OnResponse = null;
                if (on_send_func != null)
                {
                    OnSend += on_send_func;
                }
                if (on_response_func != null)
                {
                    OnResponse += on_response_func;
                }
            }
            #endregion

            #region Properties
            public string SessionKey { get { return sessionKey; } }
            public string Action { get { return action; } }
            public string TagID { get { return tagId; } }
            #endregion

            #region IClosable
            /// <summary>
            /// Drops both handlers and the identifying strings. Afterwards UniqueKey and TagKey are
            /// built from nulls, which string.Format renders as empty, so a closed context no
            /// longer matches its former key.
            /// </summary>
            public void Close()
            {
                OnSend = null;
                OnResponse = null;
                sessionKey = null;
                tagId = null;
                action = null;
            }
            #endregion

            #region Helper Methods
            public string UniqueKey
            {
                get { return BuildUniqueKey(action, this.TagID, this.requestIndex); }
            }

            public string TagKey
            {
                get { return BuildTagKey(TagID, requestIndex); }
            }

            /// <summary>
            /// Joins tag and index with '@', e.g. "btn@7"; this is the value sent to the server as
            /// the action id.
            /// </summary>
            protected static string BuildTagKey(string tag_id, long request_index)
            {
                return string.Format("{0}@{1}", tag_id, request_index);
            }

            public static string BuildUniqueKey(string action, string tag_id, long request_index)
            {
                return string.Format("{0}.{1}", action, BuildTagKey(tag_id, request_index));
            }

            /// <summary>
            /// Splits on '@' and uses the first two pieces. A key without '@' makes parsed[1] throw
            /// IndexOutOfRangeException. An index that fails to parse leaves request_index at 0.
            /// </summary>
            public static void ParseTagKey(string tagkey, out string tag_id, out long request_index)
            {
                var parsed = tagkey.Split('@');
                tag_id = parsed[0];
                long.TryParse(parsed[1], out request_index);
            }
            #endregion

            #region IEquatable<RequestContext>
            public bool Equals(RequestContext other)
            {
                if (object.ReferenceEquals(other, null))
                {
                    return false;
                }

                // Equality depends on the composed key string alone, not on handlers or the
                // session key.
                return this.UniqueKey.Equals(other.UniqueKey);
            }
            public override bool Equals(object obj)
            {
                var other = obj as RequestContext;
                if (object.ReferenceEquals(other, null))
                {
                    return false;
                }

                return Equals(other);
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
            /// <summary>
            /// A null left side equals only null; otherwise Equals returns false for a null right
            /// side.
            /// </summary>
            public static bool operator ==(RequestContext a, RequestContext b)
            {
                if (object.ReferenceEquals(a, null))
                {
                    return object.ReferenceEquals(b, null);
                }

                return a.Equals(b);
            }
            public static bool operator !=(RequestContext a, RequestContext b)
            {
                return (a == b) == false;
            }
            #endregion

            #region Invoke
            /// <summary>
            /// A context with no handler simply skips the call.
            /// </summary>
            public void InvokeOnSend(Request r)
            {
                if (OnSend == null)
                {
                    return;
                }

                OnSend(r);
            }

            public void InvokeOnResponse(Response res)
            {
                if (OnResponse == null)
                {
                    return;
                }

                OnResponse(res);
            }
            #endregion
        }

        /// <summary>
        /// Pairs a RequestContext with the Hashtable that is sent as its params.
        /// </summary>
        public class Request : IClosable
        {
            #region Fields
            protected RequestContext context;
            protected Hashtable parameters;
            #endregion

            #region Instantiation
            internal Request(RequestContext context, Hashtable parameters)
            {
                this.context = context;
                this.parameters = parameters;
            }
            #endregion

            #region Properties
            public RequestContext Context { get { return this.context; } }
            public Hashtable Parameters { get { return this.parameters; } }
            #endregion

            #region Methods
            public void Call()
            {
                NetCommunicator.Call(this);
            }

            /// <summary>
            /// Builds one entry of the "actions" array: the action name, the TagKey (not the full
            /// UniqueKey) as id, and the parameters. The reply must echo both action and id, or
            /// DispatchResponse cannot rebuild the key that finds this request.
            /// </summary>
            public Hashtable ToRequestJsonHash()
            {
                var result = new Hashtable();
                result.Add(kPROTOCOL_ACTION, Context.Action);
                result.Add(kPROTOCOL_ACTION_ID, Context.TagKey);
                result.Add(kPROTOCOL_ACTION_PARAMETERS, this.Parameters);
                return result;
            }
            #endregion

            #region IClosable Methods
            /// <summary>
            /// Closing the request also closes its context, which drops that context's handlers.
            /// </summary>
            public void Close()
            {
                if (context != null)
                {
                    context.Close();
                }

                context = null;
                // This clears the caller's own Hashtable, because the constructor keeps a
                // reference to it.
                if (parameters != null)
                {
                    parameters.Clear();
                }

                parameters = null;
            }
            #endregion
        }

        /// <summary>
        /// Describes one batched send: its ID, the requests in it and how many retries it has had.
        /// As a struct it is copied on every pass and lookup, so a change such as a tryCount
        /// increment affects only that copy until the copy is stored back.
        /// </summary>
        public struct SendContext
        {
            /// <summary>
            /// True for tryCount 0, 1 and 2, so a batch is attempted at most four times: the first
            /// send plus three retries.
            /// </summary>
            public bool EnableRetry { get { return tryCount < 3; } }
            public long sendID;
            public List<Request> requests;
            public int tryCount;
            public void Dispose()
            {
                sendID = -1;
                requests = null;
            }
            public override string ToString()
            {
                return string.Format("[SendContext] id:{0} {1} requests", sendID, this.requests.Count);
            }
        }

        /// <summary>
        /// Wraps one reply entry with its matching Request, whether its status was "success", and
        /// the raw entry Hashtable.
        /// </summary>
        public class Response
        {
            #region Fields
            public Request request;
            protected bool isSucceed;
            protected Hashtable jsonHash;
            #endregion

            #region Instantiation
            internal Response(Request request, bool is_succeed, Hashtable json_hash)
            {
                this.request = request;
                this.isSucceed = is_succeed;
                this.jsonHash = json_hash;
            }
            #endregion

            #region Properties
            /// <summary>
            /// Reads through request, so it throws NullReferenceException once Dispose has set
            /// request to null.
            /// </summary>
            public RequestContext Context { get { return request.Context; } }
            public bool IsSucceed { get { return isSucceed; } }
            public Hashtable JsonHash { get { return jsonHash; } }

            #endregion

            #region Methods
            public void Dispose()
            {
                if (request != null)
                {
                    request.Close();
                }

                request = null;
            }
            #endregion
        }

        public delegate void ErrorDelegate(SendContext requests, string error);
        public delegate void RequestDelegate(Request req);
        public delegate void ResponseDelegate(Response res);
        #endregion

        #region Event
        /// <summary>
        /// OnResponse fires for each matched reply, before that request's own handler. OnRecieved
        /// fires once per batch, after DispatchResponse has handled every entry.
        /// </summary>
        public event ResponseDelegate OnResponse;
        public event Action OnRecieved;
        public event Action OnInternetNotReachable;
        /// <summary>
        /// OnError receives the batch and the WWW error text. The text is null or empty when the
        /// transport succeeded but DispatchResponse rejected the reply.
        /// </summary>
        public event ErrorDelegate OnError;
        #endregion

        #region Constants
        public const float kSEND_DELAY_SEC = 0.1f;
        #endregion

        #region SendQueue
        /// <summary>
        /// Time gathered toward the next send. It grows only while requests are queued and resets
        /// to zero on each send.
        /// </summary>
        protected float elapsedSendSec;
        protected List<Request> queuedRequest = new List<Request>();
        protected Dictionary<string, Request> runningRequests = new Dictionary<string, Request>();

        /// <summary>
        /// With kSEND_DELAY_SEC at 0.1, requests queued at 60 frames per second go out together
        /// about six frames later.
        /// </summary>
        protected void UpdateSend(float dt_sec)
        {
            if (queuedRequest.Count <= 0)
            {
                return;
            }

            elapsedSendSec += dt_sec;
            if (elapsedSendSec >= kSEND_DELAY_SEC)
            {
                elapsedSendSec = 0f;

                SendQueuedRequests();
            }
        }

        /// <summary>
        /// The whole queue goes out as one batch with a fresh send ID and tryCount 0. The queue is
        /// then cleared, so anything added later waits for the next timer.
        /// </summary>
        protected void SendQueuedRequests()
        {
            var send_reqs = queuedRequest.Clone();
            queuedRequest.Clear();

            // StartCoroutine runs the coroutine up to its first yield before returning.
            StartCoroutine("CO_SendAndReceive", new SendContext() { sendID = GetNextSendIDandIncrease(), requests = send_reqs, tryCount = 0});
        }

        /// <summary>
        /// Closes and drops requests not yet sent and forgets stored batches, so RetryRequest can
        /// no longer resend them. Requests already in runningRequests stay there.
        /// </summary>
        public void ForceClearContexts()
        {
            foreach (var r in queuedRequest)
            {
                r.Close();
            }

            queuedRequest.Clear();
            sendedContextTable.Clear();
        }

        public void ForceClearErrorEvent()
        {
            OnError = null;
            OnInternetNotReachable = null;
        }
        #endregion

        #region Send Request
        private Dictionary<long, SendContext> sendedContextTable = new Dictionary<long, SendContext>();

        /// <summary>
        /// The counter is static, so send IDs keep increasing across instances; the first batch
        /// gets ID 1.
        /// </summary>
        private static long sendId = 0;
        protected long GetNextSendIDandIncrease()
        {
            return ++sendId;
        }

        /// <summary>
        /// Null is ignored; otherwise the request only joins the queue and leaves with the next
        /// batch.
        /// </summary>
        public void CallRequest(Request r)
        {
            if (r == null)
            {
                return;
            }

            queuedRequest.Add(r);
        }

        /// <summary>
        /// Needs a live shared instance, since Shared is set only in Awake.
        /// </summary>
        public static void Call(Request r)
        {
            Shared.CallRequest(r);
        }

        /// <summary>
        /// Builds the request but does not queue it; the caller still has to call Call or
        /// Request.Call. Every request gets the same fixed session key string.
        /// </summary>
        public static Request NewRequest(string action_name, Hashtable parameters, string tag_id, RequestDelegate on_send_func = null, ResponseDelegate on_response_func = null)
        {
            var session_key = "SESSIONKEY";

            var context = new RequestContext(session_key, action_name, tag_id, on_send_func, on_response_func);

            var req = new Request(context, parameters);
            return req;
        }

        /// <summary>
        /// Resends the copy stored in sendedContextTable, not the one passed in. The stored copy's
        /// tryCount is incremented and the new coroutine stores it back, which is how the retry
        /// count carries over from one attempt to the next.
        /// </summary>
        protected void RetryRequest(SendContext c)
        {
            if (sendedContextTable.ContainsKey(c.sendID) == false)
            {
                return;
            }

            var last_context = sendedContextTable[c.sendID];
            if(last_context.requests == null || last_context.requests.Count == 0)
            {
                LogWarning("NO LAST-REQUESTs");
                return;
            }

            ++last_context.tryCount;

            StartCoroutine("CO_SendAndReceive", last_context);
        }

        IEnumerator CO_SendAndReceive(SendContext send_context)
        {
            Log("[NET]Send Requests : " + send_context.ToString());
            // Stored before anything can fail, so RetryRequest can find this batch by its ID.
            sendedContextTable[send_context.sendID] = send_context;

            var is_remove_send_context = true;

            // 네트워크를 사용할 수 없다면
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (OnInternetNotReachable != null)
                {
                    OnInternetNotReachable();
                }
            }
            else
            {
                var key_list = new List<string>();

                foreach (var req in send_context.requests)
                {
                    key_list.Add(req.Context.UniqueKey);

                    // Dictionary.Add throws ArgumentException if the key is already running, e.g.
                    // when one Request is queued twice before its reply.
                    runningRequests.Add(req.Context.UniqueKey, req);

                    // REQUEST
                    req.Context.InvokeOnSend(req);
                }

                // JSON
                var request_jsons = new List<Hashtable>();
                foreach (var req in send_context.requests)
                {
                    request_jsons.Add(req.ToRequestJsonHash());
                }
                var root_json = new Hashtable();
                // The body has the shape {"actions": [{"action", "id", "params"}, ...]} and is
                // posted as the single form field named by kPROTOCOL_POST_FIELD.
                root_json.Add(kPROTOCOL_ACTION_GROUP, new ArrayList(request_jsons));

                var root_str = JSON.JsonEncode(root_json, true);
                var post = new WWWForm();
                post.AddField(kPROTOCOL_POST_FIELD, root_str);
                Log(root_str);

                WWW www = new WWW(string.Empty, post);

                yield return www;
                var is_failed = false;
                string www_error = null;
                // DispatchResponse runs only when there is no transport error. A reply it rejects
                // also counts as a failure.
                if (string.IsNullOrEmpty(www.error) == false || DispatchResponse(www.text) == false)
                {
                    LogWarning("SERVER_ERROR :" + www.error);

                    foreach (var k in key_list)
                    {
                        // Removing the keys lets a retry add the same requests again without a
                        // duplicate-key exception.
                        runningRequests.Remove(k);
                    }

                    is_failed = true;
                    www_error = www.error;
                }
                else
                {
                    Log("[NET] RECV OK");
                    Log(www.text);
                }

                www.Dispose();
                www = null;

                // 실패시 예외처리
                if (is_failed)
                {
                    // Only errors whose text contains "timed out" are retried. The batch stays in
                    // sendedContextTable because the retry coroutine has already stored it under
                    // the same ID by the time StartCoroutine returns.
                    if (www_error != null && www_error.Contains("timed out") && send_context.EnableRetry)
                    {
                        RetryRequest(send_context);
                        is_remove_send_context = false;
                    }
                    else
                    {
                        if (OnError != null)
                        {
                            OnError(send_context, www_error);
                        }

                    }
                }
                else
                {
                    if (OnRecieved != null)
                    {
                        OnRecieved();
                    }
                }
            }

            // Successes, final failures and the unreachable-network case all remove the batch, so
            // none of them can be retried afterwards.
            if (is_remove_send_context)
            {
                sendedContextTable.Remove(send_context.sendID);
                send_context.Dispose();
            }
        }
        #endregion

        #region Dispatch Response
        /// <summary>
        /// Returns false only when the reply is not a JSON object with an "actions" array. Entries
        /// that are null or match no running request are skipped, and the call still returns true.
        /// </summary>
        protected bool DispatchResponse(string response_rawstr)
        {
            Log(response_rawstr);
            var rootjson = JSON.JsonDecode(response_rawstr) as Hashtable;
            if (rootjson == null)
            {
                return false;
            }

            var resgroup_array = rootjson[kPROTOCOL_ACTION_GROUP] as ArrayList;
            if (resgroup_array == null)
            {
                return false;
            }

            Log("[NET]Received Responses: " + resgroup_array.Count);
            // Each element is cast to Hashtable, so an element that is not an object throws
            // InvalidCastException instead of being skipped.
            foreach (Hashtable res in resgroup_array)
            {
                if (res == null)
                {
                    continue;
                }

                string unique_key = null;

                string tag_id;
                long request_index;
                RequestContext.ParseTagKey(res[kPROTOCOL_ACTION_ID] as string, out tag_id, out request_index);

                // Rebuilds the sender's UniqueKey from the echoed action and id, e.g. action
                // "Login" and id "btn@7" give "Login.btn@7".
                unique_key = RequestContext.BuildUniqueKey(res[kPROTOCOL_ACTION] as string, tag_id, request_index);

                if (runningRequests.ContainsKey(unique_key) == false)
                {
                    Debug.LogError("No Request : " + unique_key);
                    continue;
                }

                Request request = runningRequests[unique_key];


                // The status comparison ignores case, so "Success" and "SUCCESS" also count. A
                // missing status makes ToLower throw NullReferenceException.
                var is_succeed = (res[kPROTOCOL_RESPONSE_STATUS] as string).ToLower() == "success";
                var response = new Response(request, is_succeed, res);

                // Each handler call has its own try block, so an exception in the global handler
                // still lets the request's own handler run and the loop continue.
                try
                {
                    // NetCommunicator의 Event
                    if (Shared.OnResponse != null)
                    {
                        Shared.OnResponse(response);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("[NetCommunicator]OnResponse.Dispatch Exception\n"+e);
                }

                try
                {
                    // 개별 Context 이벤트 처리
                    response.Context.InvokeOnResponse(response);
                }
                catch (Exception e)
                {
                    Debug.LogError("[Response]Dispatch Exception\n"+e);
                }

                // Disposing closes the request, and its key is taken out of runningRequests.
                response.Dispose();
                runningRequests.Remove(unique_key);
            }

            return true;
        }
        #endregion

        #region Constants
        public const string kPROTOCOL_POST_FIELD       = "classData";      //POST 전송시 실려가는 변수명


        public const string kPROTOCOL_ACTION_GROUP     = "actions";        //요청(Request) 배열
        public const string kPROTOCOL_ACTION           = "action";         //수행되는 액션(Action) ex) MatchRegister, ...
        public const string kPROTOCOL_ACTION_ID        = "id";             //액션(Action) 수행시 요청된 Key
        public const string kPROTOCOL_ACTION_PARAMETERS = "params";         //액션(Action)에 넘겨줄 파라메터들


        /// <summary>
        /// Key of the value that DispatchResponse compares against "success".
        /// </summary>
        public const string kPROTOCOL_RESPONSE_STATUS  = "status";
        #endregion Constants

        public void Log(string msg)
        {
            UnityEngine.Debug.Log(msg);
        }

        public void LogWarning(string msg)
        {
            UnityEngine.Debug.LogWarning(msg);
        }
    }
}
