// Stand-in for UnityEngine.WWW, Ping and the legacy Network class: WWW does a real HTTP GET and Ping a real ICMP
// echo, each on a background task, to this machine only (no traffic leaves it); a coroutine that yields a
// WWW waits until it is done. The legacy networking is never started, so this process is never its client.
using System;
using System.Collections;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace UnityEngine {
    public class WWW : IEnumerator {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;
        string body = "";
        string failure;

        public WWW(string url) {
            this.url = url;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !Ping.Local(uri.Host)) {
                failure = "Cannot resolve destination host";
                done = true;
                return;
            }
            Task.Run(async () => {
                try {
                    using (HttpResponseMessage response = await client.GetAsync(url)) {
                        body = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode) {
                            failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                } catch (Exception e) {
                    failure = e.Message;
                }
                done = true;
            });
        }

        public string url { get; private set; }
        public string text { get { return done ? body : ""; } }
        public string error { get { return done ? failure : null; } }

        object IEnumerator.Current { get { return null; } }

        bool IEnumerator.MoveNext() {
            return !done;
        }

        void IEnumerator.Reset() {
        }
    }

    public sealed class Ping {
        volatile bool done;
        volatile int ms = -1;

        public Ping(string address) {
            ip = address;
            if (!Local(address)) {
                done = true;
                return;
            }
            Task.Run(async () => {
                try {
                    using (var ping = new System.Net.NetworkInformation.Ping()) {
                        PingReply reply = await ping.SendPingAsync(address, 2000);
                        if (reply.Status == IPStatus.Success) {
                            ms = (int)reply.RoundtripTime;
                        }
                    }
                } catch (Exception) {
                }
                done = true;
            });
        }

        // This machine has no network beyond itself: only its own addresses are reached.
        internal static bool Local(string host) {
            System.Net.IPAddress parsed;
            return host == "localhost" || System.Net.IPAddress.TryParse(host.Trim('[', ']'), out parsed) && System.Net.IPAddress.IsLoopback(parsed);
        }

        public string ip { get; private set; }
        public bool isDone { get { return done; } }
        public int time { get { return done ? ms : -1; } }
    }

    public static class Network {
        public static bool isClient { get { return false; } }
    }
}
