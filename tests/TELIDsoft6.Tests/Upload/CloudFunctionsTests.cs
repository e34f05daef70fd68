using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using TELIDProtocol;
using TELIDProtocol.TELID.DataStructures;
using TELIDUploadCloud_WPF.Helpers;
using Xunit;

namespace TELIDsoft6.Tests.Upload
{
    /// <summary>
    /// The upload program's calls against a server on 127.0.0.1 that the test runs: it answers one request and keeps what it got.
    /// </summary>
    [Collection("CloudFunctions")]
    public class CloudFunctionsTests
    {
        private sealed class OneRequestServer : IDisposable
        {
            private readonly HttpListener m_listener = new HttpListener();
            public string Method, Path, Authorization, Body;

            public OneRequestServer(HttpStatusCode _status, string _answer)
            {
                // HttpListener takes no port 0, so a free port is found with a short-lived
                // TcpListener first.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                // BaseURL is static, which is why these tests share one collection and never run
                // in parallel.
                CloudFunctions.BaseURL = $"http://127.0.0.1:{port}/";
                m_listener.Prefixes.Add(CloudFunctions.BaseURL);
                m_listener.Start();
                // Serves exactly one request; the fields are set before the response closes, so
                // they are filled once the awaited call returns.
                Task.Run(async () =>
                {
                    HttpListenerContext context = await m_listener.GetContextAsync();
                    Method = context.Request.HttpMethod;
                    Path = context.Request.Url.AbsolutePath;
                    Authorization = context.Request.Headers["Authorization"];
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(_answer);
                    context.Response.StatusCode = (int)_status;
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                });
            }

            public void Dispose() { m_listener.Close(); }
        }

        [Fact]
        public async Task LogIn_PostsTheCredentials_ReturnsTheToken()
        {
            using (OneRequestServer server = new OneRequestServer(HttpStatusCode.OK, "the-token"))
            {
                Assert.Equal("the-token", await CloudFunctions.CloudPerformLogInAsync("anna@example.org", "geheim"));
                Assert.Equal("POST", server.Method);
                Assert.Equal("/login", server.Path);
                // The body must match exactly, property order included.
                Assert.Equal("{\"email\":\"anna@example.org\",\"password\":\"geheim\"}", server.Body);
            }
        }

        [Fact]
        public async Task Structure_ComesBackAsLocationsWithDevicesAndOrders()
        {
            const string answer = "[{\"id\":\"L1\",\"name\":\"Plant\",\"places\":[{\"id\":\"P1\",\"devices\":[{\"id\":\"D1\",\"name\":\"Autoclave\"," +
                                  "\"orders\":[{\"id\":\"O1\",\"name\":\"Run 1\",\"uploadTime\":1767225600000}]}]}]}]";
            using (OneRequestServer server = new OneRequestServer(HttpStatusCode.OK, answer))
            {
                // The structure comes back as the raw JSON string.
                List<Location> structure = JsonSerializer.Deserialize<List<Location>>(await CloudFunctions.CloudPerformGetStructure("the-token"));

                Assert.Equal("GET", server.Method);
                Assert.Equal("/structure", server.Path);
                Assert.Equal("Bearer the-token", server.Authorization);
                Device device = structure[0].places[0].devices[0];
                Assert.Equal("Autoclave", device.name);
                // uploadTime is Unix milliseconds and needs a long.
                Assert.Equal(1767225600000, device.orders[0].uploadTime);
            }
        }

        [Fact]
        public async Task Upload_PostsTheOrderWithOneSeriesPerQuantity_ReadsTheResponse()
        {
            DateTime start = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            // An unparsable programming time is sent as UInt32.MaxValue.
            TELIDLogContents log = new TELIDLogContents { T_SerialNum = "12345678", T_SampleTime = "00:01:00", T_TimeProg = "not a time" };
            log.Headers.Add(new TELIDHeader { DataFormat = DatasetFormats.Format_332_RHT, LoggedValues = new List<TELIDValue>
            {
                new TELIDValue(0, start, new Value(21.5, "°C"), new Value(40.0, "%")),
                new TELIDValue(1, start.AddMinutes(1), new Value(22.0, "°C"), new Value(41.0, "%"))
            } });
            // The secure dataset adds no series: the two posted are temperature and humidity of
            // the RHT dataset.
            log.Headers.Add(new TELIDHeader { DataFormat = DatasetFormats.Format_Secure, LoggedValues = new List<TELIDValue> { new TELIDValue(2, start, new Value(1, "")) } });
            UploadOrder order = new UploadOrder { deviceId = "D1", name = "Run 2" };
            order.series.AddRange(new SelectedSeries { LogContents = log, ReadoutTime = "2026-03-01 10:00:00" }.GetUploadSeries());

            using (OneRequestServer server = new OneRequestServer(HttpStatusCode.OK, "{\"orderId\":\"O2\",\"seriesIds\":[\"S1\",\"S2\"]}"))
            {
                UploadResponse response = JsonSerializer.Deserialize<UploadResponse>(await CloudFunctions.CloudPerformPostUploadData("the-token", JsonSerializer.Serialize(order)));

                Assert.Equal("/upload-data", server.Path);
                Assert.Equal("O2", response.orderId);
                UploadOrder posted = JsonSerializer.Deserialize<UploadOrder>(server.Body);
                Assert.Equal(2, posted.series.Count);
                Assert.Contains("\"type\":\"HUMIDITY\"", server.Body);
                long startMs = new DateTimeOffset(start).ToUnixTimeMilliseconds();
                // Each value is a [Unix milliseconds, value] pair; the second sample is one
                // minute, 60000 ms, after start.
                Assert.Equal(new List<double> { startMs + 60000, 22.0 }, posted.series[0].values[1]);
                Assert.Equal(Unit.TEMPERATURE_GRAD, posted.series[0].unit);
                // "00:01:00" is sent as 60 seconds.
                Assert.Equal(60, posted.series[1].sampleTimeInSeconds);
                // Start and stop are the first and last sample times.
                Assert.Equal(startMs, posted.series[1].startTime);
                Assert.Equal(startMs + 60000, posted.series[1].stopTime);
                Assert.Equal(UInt32.MaxValue, posted.series[0].programmingTime);
            }
        }

        [Fact]
        public void CompressedLog_EachEntrySpreadOverTheSampleTime()
        {
            // A compressed dataset: each entry is a value and its repeat count; a repeated dataset repeats its first value
            DateTime start = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            TELIDLogContents log = new TELIDLogContents { T_SerialNum = "12345678", T_SampleTime = "00:01:00" };
            log.Headers.Add(new TELIDHeader { DataFormat = (byte)TypesInfo.DataFormats.Logging_Cur_List, LoggedValues = new List<TELIDValue>
            {
                new TELIDValue(0, start, new Value(4.0, "°C"), new Value(3, "")),
                new TELIDValue(0, start.AddMinutes(3), new Value(5.0, "°C"), new Value(2, ""))
            } });
            log.Headers.Add(new TELIDHeader { DataFormat = DatasetFormats.Format_Compressed, RepeatCount = 2, LoggedValues = new List<TELIDValue>
            {
                new TELIDValue(1, start.AddMinutes(5), new Value(6.0, "°C"))
            } });

            List<UploadSeries> series = new SelectedSeries { LogContents = log }.GetUploadSeries();

            long startMs = new DateTimeOffset(start).ToUnixTimeMilliseconds();
            UploadSeries temperature = Assert.Single(series);
            // 4.0 three times, 5.0 twice, then the repeated dataset's 6.0 twice; the count values
            // form no series of their own.
            Assert.Equal(new[] { 4.0, 4.0, 4.0, 5.0, 5.0, 6.0, 6.0 }, temperature.values.ConvertAll(v => v[1]));
            // Entries are spread one sample time apart from each entry's own time: minutes 0–2,
            // 3–4 and 5–6.
            Assert.Equal(new[] { 0.0, 1, 2, 3, 4, 5, 6 }, temperature.values.ConvertAll(v => (v[0] - startMs) / 60000));
            Assert.Equal(startMs, temperature.startTime);
            // Stop time is the last spread sample, minute 6, not the last entry's time.
            Assert.Equal(startMs + 6 * 60000, temperature.stopTime);
        }

        [Fact]
        public void SensorErrorSample_LeftOut_OrderSerialises()
        {
            // TELID.nfc keeps a sensor error sample as NaN, which JSON can't carry
            DateTime start = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            TELIDLogContents log = new TELIDLogContents { T_SerialNum = "12345678", T_SampleTime = "00:01:00" };
            log.Headers.Add(new TELIDHeader { DataFormat = DatasetFormats.Format_312, LoggedValues = new List<TELIDValue>
            {
                new TELIDValue(0, start, new Value(4.0, "°C")),
                new TELIDValue(1, start.AddMinutes(1), new Value(double.NaN, "°C")),
                new TELIDValue(2, start.AddMinutes(2), new Value(5.0, "°C"))
            } });
            UploadOrder order = new UploadOrder { deviceId = "D1", name = "Run 3" };
            order.series.AddRange(new SelectedSeries { LogContents = log }.GetUploadSeries());

            UploadOrder posted = JsonSerializer.Deserialize<UploadOrder>(JsonSerializer.Serialize(order));

            // The NaN sample is dropped; System.Text.Json throws on NaN by default, so keeping it
            // would fail the serialisation.
            Assert.Equal(new[] { 4.0, 5.0 }, Assert.Single(posted.series).values.ConvertAll(v => v[1]));
        }

        [Fact]
        public async Task FailedRequests_LogInThrows_StructureAndUploadAnswerEmpty()
        {
            // A refused login throws HttpRequestException; the other two calls answer an empty
            // string on a failure status, body or not.
            using (new OneRequestServer(HttpStatusCode.Unauthorized, ""))
            {
                await Assert.ThrowsAsync<HttpRequestException>(() => CloudFunctions.CloudPerformLogInAsync("anna@example.org", "wrong"));
            }
            using (new OneRequestServer(HttpStatusCode.InternalServerError, "[]"))
            {
                Assert.Equal("", await CloudFunctions.CloudPerformGetStructure("the-token"));
            }
            using (new OneRequestServer(HttpStatusCode.BadRequest, "{}"))
            {
                Assert.Equal("", await CloudFunctions.CloudPerformPostUploadData("the-token", "{}"));
            }
        }

        [Fact]
        public void TokenDetails_ReadsNamesAndValidity_AndRejectsWhatIsNoToken()
        {
            // TokenDetails compares the token's UTC times with the local time: valid around now in every time zone
            DateTime notBefore = DateTime.UtcNow.AddHours(-15);
            // −15 h to +15 h around now covers every UTC offset, which lies between −12 h and +14
            // h.
            string token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim("FirstName", "Anna"), new Claim("LastName", "Berg") }),
                NotBefore = notBefore,
                Expires = notBefore.AddHours(30),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes("a test key that is long enough for HS256")), SecurityAlgorithms.HmacSha256)
            });

            TokenDetails details = new TokenDetails(token);
            Assert.Equal("Anna", details.FirstName);
            Assert.Equal("Berg", details.LastName);
            Assert.True(details.IsValid);
            // Token times are whole seconds, hence the one-second tolerance.
            Assert.Equal(notBefore.AddHours(30), details.ValidUntil, TimeSpan.FromSeconds(1));

            // A string that is no token gives IsValid false rather than throwing.
            Assert.False(new TokenDetails("not a token").IsValid);
        }
    }
}
