/*
 * Sends requests through UnityWebRequestDriver to a LoopbackServer, ticks the engine loop until
 * the callback or task completes, and then compares the reply with what the server recorded. The
 * handler answers /fail with 500 and a JSON error, streams /slow in timed chunks so progress can
 * be reported, and echoes the HTTP method for every other path. The tests cover the callback and
 * Task forms, query and body encoding, download progress and both kinds of failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Unity.Networking.Drivers;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P002
{
    [Collection("Engine")]
    public class UnityWebRequestDriverTests : EngineTest
    {
        readonly LoopbackServer _server;

        public UnityWebRequestDriverTests()
        {
            _server = new LoopbackServer((request, response) =>
            {
                if (request.Path == "/fail")
                {
                    response.StatusCode = 500;
                    return "{\"error\":\"boom\"}";
                }
                if (request.Path == "/slow")
                {
                    // 65536 bytes are sent as 8 chunks of 8192, each flushed with a 30 ms pause,
                    // so the body arrives over about 240 ms; the length is set first, and null is
                    // returned so OnContext writes nothing more.
                    var body = new byte[64 * 1024];
                    response.ContentLength64 = body.Length;
                    for (var i = 0; i < 8; i++)
                    {
                        response.OutputStream.Write(body, i * 8192, 8192);
                        response.OutputStream.Flush();
                        Thread.Sleep(30);
                    }
                    return null;
                }
                return "answer:" + request.Method;
            });
        }

        public override void Dispose()
        {
            _server.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Creates a new driver for each connection on the test's main context; the extra header
        /// lets the tests check that headers reach the server.
        /// </summary>
        IHttpConnection Connect(string path, IHttpParam param = null)
        {
            var driver = new UnityWebRequestDriver(MainContext);
            var connection = driver.Create(new HttpUrl(_server.Url, path),
                new HttpHeader(new Dictionary<string, string> { { "X-Sdk-Test", "yes" } }));
            connection.Param = param;
            return connection;
        }

        /// <summary>
        /// Takes alternating names and values; an odd count indexes past the end and throws.
        /// </summary>
        static HttpParam Param(params string[] nameValues)
        {
            var param = new HttpParam();
            for (var i = 0; i < nameValues.Length; i += 2) param.AddField(nameValues[i], nameValues[i + 1]);
            return param;
        }

        /// <summary>
        /// Requests come out in arrival order; tests that send several requests wait for each one
        /// to finish first, so the order is fixed.
        /// </summary>
        ReceivedRequest Received()
        {
            Assert.True(_server.Requests.TryDequeue(out var request));
            return request;
        }

        [Fact]
        public void Get_CallbackForm_SendsParamAsQueryWithHeaders()
        {
            IHttpResponse response = null;
            Connect("/models", Param("count", "3", "q", "a b")).GetAsync(r => response = r, e => throw e);

            Assert.True(EngineLoop.TickUntil(() => response != null));
            Assert.Equal(200, response.StatusCode);
            Assert.Equal("answer:GET", response.Text);
            var request = Received();
            Assert.Equal("GET", request.Method);
            // The space in "a b" is decoded by ParseQuery whether it was sent as '+' or as %20.
            Assert.Equal(new Dictionary<string, string> { { "count", "3" }, { "q", "a b" } }, ReceivedRequest.ParseQuery(request.Query));
            Assert.Equal("yes", request.Headers["X-Sdk-Test"]);
        }

        [Fact]
        public void Post_CallbackForm_SendsTextAndBinaryFieldsAsMultipartBody()
        {
            var param = Param("name", "avatar");
            param.AddField("file", new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            IHttpResponse response = null;
            Connect("/upload", param).PostAsync(r => response = r, e => throw e);

            Assert.True(EngineLoop.TickUntil(() => response != null));
            Assert.Equal("answer:POST", response.Text);
            var request = Received();
            Assert.StartsWith("multipart/form-data", request.ContentType);
            // ISO-8859-1 maps each byte to one character, so the binary field's 0x89 byte survives
            // as the character U+0089 next to "PNG".
            var body = Encoding.GetEncoding("ISO-8859-1").GetString(request.Body);
            Assert.Contains("name=\"name\"", body);
            Assert.Contains("avatar", body);
            Assert.Contains("name=\"file\"", body);
            Assert.Contains("\u0089PNG", body);
        }

        [Fact]
        public async Task PostTextOnly_PutAndDelete_TaskForm_SendTheirVerbs()
        {
            // Each call finishes before the next starts, so the server receives POST, PUT and
            // DELETE in that order.
            var post = Connect("/text", Param("a", "1")).PostAsync();
            Assert.True(EngineLoop.TickUntil(() => post.IsCompleted));
            var put = Connect("/item", Param("title", "new title")).PutAsync();
            Assert.True(EngineLoop.TickUntil(() => put.IsCompleted));
            var delete = Connect("/item", Param("id", "7")).DeleteAsync();
            Assert.True(EngineLoop.TickUntil(() => delete.IsCompleted));

            Assert.Equal("answer:POST", (await post).Text);
            Assert.Equal("answer:PUT", (await put).Text);
            Assert.Equal("answer:DELETE", (await delete).Text);
            var postRequest = Received();
            // A text-only POST arrives as a urlencoded form, unlike the multipart body sent when a
            // binary field is present.
            Assert.Equal("1", postRequest.Form["a"]);
            var putRequest = Received();
            Assert.Equal("PUT", putRequest.Method);
            Assert.Equal("new title", putRequest.Form["title"]);
            var deleteRequest = Received();
            Assert.Equal("DELETE", deleteRequest.Method);
            // DELETE carries its param in the query string.
            Assert.Equal("?id=7", deleteRequest.Query);
        }

        [Fact]
        public void Download_ReportsProgressBetweenZeroAndOne()
        {
            var progress = new List<float>();
            IHttpResponse response = null;
            var connection = Connect("/slow");
            connection.OnDownloadProgressChanged = progress.Add;
            connection.GetAsync(r => response = r, e => throw e);

            Assert.True(EngineLoop.TickUntil(() => response != null, 2000));
            Assert.Equal(64 * 1024, response.Data.Length);
            Assert.NotEmpty(progress);
            Assert.All(progress, p => Assert.InRange(p, 0f, 1f));
            // Progress never goes down: the list equals its own sorted copy.
            Assert.Equal(progress.OrderBy(p => p), progress);
        }

        [Fact]
        public void HttpErrorStatus_FailsWithResponse_InBothForms()
        {
            HttpRequestFailedException error = null;
            Connect("/fail").GetAsync(r => throw new Exception("no success expected"), e => error = e);
            var task = Connect("/fail", Param("a", "1")).PostAsync();

            // The callback form and the Task form both fail on the same 500 reply.
            Assert.True(EngineLoop.TickUntil(() => error != null && task.IsCompleted));
            Assert.Equal(500, error.Response.StatusCode);
            Assert.True(error.Response.IsHttpError);
            Assert.Equal("{\"error\":\"boom\"}", error.Response.Text);
            // The faulted task's exception holds the HttpRequestFailedException as its inner
            // exception.
            var taskError = Assert.IsType<HttpRequestFailedException>(task.Exception.InnerException);
            Assert.Equal(500, taskError.Response.StatusCode);
        }

        [Fact]
        public void UnreachableHost_FailsAsNetworkErrorWithTheErrorAsText()
        {
            var url = _server.Url;
            // Disposing the server closes its listener, so nothing answers at the captured URL.
            _server.Dispose();
            HttpRequestFailedException error = null;
            new UnityWebRequestDriver(MainContext).Create(new HttpUrl(url, "/gone"))
                .GetAsync(r => throw new Exception("no success expected"), e => error = e);

            Assert.True(EngineLoop.TickUntil(() => error != null));
            Assert.True(error.Response.IsNetworkError);
            Assert.False(string.IsNullOrEmpty(error.Response.Text));
            // For a network error, the response text is the raw error message.
            Assert.Equal(error.Response.RawErrorMessage, error.Response.Text);
        }
    }
}
