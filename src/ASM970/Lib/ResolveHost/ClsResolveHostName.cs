/*
 * Turns a host name or address string into its first IPv4 address within a time limit. It starts
 * the asynchronous DNS lookup and waits on its handle. Every failure path, including an exception,
 * returns false and leaves ipv4 as it was passed in.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ASM970.Lib.ResolveHost
{
    /// <summary>
    /// ホスト名(またはIPアドレス文字列)をIPv4アドレスへ変換する。
    /// </summary>
    public class ClsResolveHostName
    {
        /// <summary>
        /// host を timeoutMs 以内に解決し、最初のIPv4アドレスを ipv4 に返す。
        /// 解決できない、IPv4が無い、または時間切れなら false。
        /// </summary>
        public bool ResolveHostName(string host, int timeoutMs, ref string ipv4)
        {
            try
            {
                IAsyncResult ar = Dns.BeginGetHostAddresses(host, null, null);
                // WaitOne takes the timeout in milliseconds; -1 would wait without limit.
                if (!ar.AsyncWaitHandle.WaitOne(timeoutMs))
                {
                    return false;
                }
                foreach (IPAddress addr in Dns.EndGetHostAddresses(ar))
                {
                    // IPv6 entries are skipped, so a host that has only IPv6 addresses yields
                    // false.
                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipv4 = addr.ToString();
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
