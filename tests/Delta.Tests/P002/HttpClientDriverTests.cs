/*
 * Exercises the HTTP driver against a loopback server. The handler answers "answer:" plus the
 * method, returns a 404 with an error envelope on /fail, and sends a 64 KiB body in slowed chunks
 * on /big. Callback-form requests are driven by ticking the engine loop, because their results are
 * delivered on the main-thread context, while task-form requests are waited on directly. The
 * server queues each request it receives, so the tests read its query, headers, form and raw body
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Networking.Drivers;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P002
{
    [Collection("Engine")]
    public class HttpClientDriverTests : EngineTest
    {
        readonly LoopbackServer _server = new LoopbackServer((request, response) =>
        {
            if (request.Path == "/fail")
            {
                response.StatusCode = 404;
                return "{\"error\":{\"message\":\"not found\"}}";
            }
            if (request.Path == "/big")
            {
                // The body is 64 KiB of zeros, written as eight 8192-byte chunks with a flush and
                // a 20 ms pause after each. This makes it arrive in parts, so progress can be
                // reported more than once.
                var body = new byte[64 * 1024];
                // Setting the length up front lets the client know the total size and turn
                // received bytes into a fraction.
                response.ContentLength64 = body.Length;
                for (var i = 0; i < 8; i++)
                {
                    response.OutputStream.Write(body, i * 8192, 8192);
                    response.OutputStream.Flush();
                    Thread.Sleep(20);
                }
                return null;
            }
            return "answer:" + request.Method;
        });

        public override void Dispose()
        {
            _server.Dispose();
            base.Dispose();
        }

        IHttpConnection Connect(string path, HttpParam param = null) =>
            Connect(_server.Url, path, param);

        static IHttpConnection Connect(string host, string path, HttpParam param = null)
        {
            // Each connection uses a new driver bound to the main context and carries the
            // X-Sdk-Test header, which the first test finds at the server.
            var connection = new HttpClientDriver(MainContext).Create(new HttpUrl(host, path),
                new HttpHeader(new Dictionary<string, string> { { "X-Sdk-Test", "yes" } }));
            connection.Param = param;
            return connection;
        }

        [Fact]
        public void Get_CallbackForm_SendsQueryAndHeaders_AndAnswersOnTheContext()
        {
            var param = new HttpParam();
            param.AddField("count", "3");
            // The callback must run on the thread that ticks the engine, not on a pool thread.
            var testThread = Thread.CurrentThread.ManagedThreadId;
            IHttpResponse response = null;
            var callbackThread = -1;
            Connect("/models", param).GetAsync(r => { response = r; callbackThread = Thread.CurrentThread.ManagedThreadId; }, e => throw e);

            Assert.True(EngineLoop.TickUntil(() => response != null));
            Assert.Equal(testThread, callbackThread);
            Assert.Equal("answer:GET", response.Text);
            Assert.True(_server.Requests.TryDequeue(out var request));
            // For a GET, text fields go into the query string.
            Assert.Equal("?count=3", request.Query);
            Assert.Equal("yes", request.Headers["X-Sdk-Test"]);
        }

        [Fact]
        public void PostAndPut_TaskForm_SendTextAsFormAndBinaryAsMultipart()
        {
            var text = new HttpParam();
            text.AddField("character_model_id", "42");
            var binary = new HttpParam();
            binary.AddField("caption", "hello");
            // The byte[] field is what makes this param binary. The test expects it sent as
            // multipart, while the text-only param goes as a plain form.
            binary.AddField("image", new byte[] { 0x89, 0x50, 0x4E, 0x47 });

            // These tasks complete without any engine ticking; the thread simply blocks for up to
            // ten seconds.
            var post = Connect("/text", text).PostAsync();
            Assert.True(post.Wait(10000));
            var put = Connect("/binary", binary).PutAsync();
            Assert.True(put.Wait(10000));

            Assert.Equal("answer:POST", post.Result.Text);
            Assert.Equal("answer:PUT", put.Result.Text);

            Assert.True(_server.Requests.TryDequeue(out var textRequest));
            Assert.Equal("42", textRequest.Form["character_model_id"]);
            Assert.True(_server.Requests.TryDequeue(out var binaryRequest));
            Assert.StartsWith("multipart/form-data", binaryRequest.ContentType);
            var body = Encoding.GetEncoding("ISO-8859-1").GetString(binaryRequest.Body);
            // Quotes are removed so the check passes whether or not the part name is quoted.
            Assert.Contains("name=caption", body.Replace("\"", ""));
            Assert.Contains("\u0089PNG", body);
        }

        [Fact]
        public void Download_ReportsRisingProgressUpToOne()
        {
            var progress = new List<float>();
            IHttpResponse response = null;
            var connection = Connect("/big");
            connection.OnDownloadProgressChanged = progress.Add;
            connection.GetAsync(r => response = r, e => throw e);

            // Waits up to 2000 ms for both the response and a final progress value of exactly 1.
            Assert.True(EngineLoop.TickUntil(() => response != null && progress.LastOrDefault() == 1f, 2000));
            Assert.Equal(64 * 1024, response.Data.Length);
            // Sorting must leave the list unchanged, so progress never goes down between reports.
            Assert.Equal(progress.OrderBy(p => p), progress);
        }

        [Fact]
        public void HttpErrorStatus_AndUnreachableHost_FailWithHttpRequestFailedException()
        {
            HttpRequestFailedException error = null;
            Connect("/fail").GetAsync(r => throw new Exception("no success expected"), e => error = e);
            Assert.True(EngineLoop.TickUntil(() => error != null));
            Assert.Equal(404, error.Response.StatusCode);
            // An HTTP status error keeps the response, with its status code and the server's body.
            Assert.True(error.Response.IsHttpError);
            Assert.Contains("not found", error.Response.Text);

            var url = _server.Url;
            // The server is closed first, so nothing listens on that URL and the request fails at
            // the network level.
            _server.Dispose();
            var task = Connect(url, "/gone").DeleteAsync();
            // The task form wraps the failure in an AggregateException, whose inner exception is
            // the same HttpRequestFailedException type the callback form receives.
            var networkError = Assert.IsType<HttpRequestFailedException>(
                Assert.Throws<AggregateException>(() => task.Wait(10000)).InnerException);
            Assert.True(networkError.Response.IsNetworkError);
            Assert.False(string.IsNullOrEmpty(networkError.Response.RawErrorMessage));
        }
    }
}
