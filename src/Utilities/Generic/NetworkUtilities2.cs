/*
 * Decides whether a host name or address means the local machine, or the same host as another
 * name, trying cheap string checks before DNS. The local host name and its addresses are looked up
 * once, when the class is first used, and then reused. IsLocalHost, IsSameHost and GetIpAddresses
 * call one another, and each runs inside a Timed.Block section that records its cost under its
 * method name.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text.RegularExpressions;

namespace Lorsalia.Utilities.Generic
{
  public static class NetworkUtilities2
  {
    #region Static

    static string s_localHostName = Dns.GetHostName();
    static IPAddress[] s_LocalHostIpAddresses = Dns.GetHostAddresses(s_localHostName);
    public const string LOCALHOST = "localhost";

    /// <summary>
    /// The checks run from cheapest to most costly: the loopback pattern, the word localhost and
    /// the machine's own name. A DNS comparison through IsSameHost follows only when useDns is set.
    /// </summary>
    public static bool IsLocalHost(string ipAddressOrHostname, bool useDns = true)
    {
      using (Timed.Block())
      {
        // Using Regex since 127.*.*.* is a legitimate Local IP Address
        if (Regex.IsMatch(ipAddressOrHostname, @"^127[.]\d{1,3}[.]\d{1,3}[.]\d{1,3}$"))
          return true;

        if(ipAddressOrHostname.Equals(LOCALHOST, StringComparison.InvariantCultureIgnoreCase))
          return true;

        if (ipAddressOrHostname.Equals(s_localHostName, StringComparison.InvariantCultureIgnoreCase))
          return true;

        // GetIpAddresses calls back into this method with useDns false, which stops the calls from
        // looping.
        if (useDns)
          return IsSameHost(ipAddressOrHostname, s_localHostName);
        return false;
      }
    }
    public static bool IsSameHost(string ipAddressOrHostname1, string ipAddressOrHostname2)
    {
      using (Timed.Block())
      {
        // Two equal strings, including two nulls, count as the same host without any lookup; after
        // that, a single null gives false.
        if (string.Equals(ipAddressOrHostname1, ipAddressOrHostname2, StringComparison.CurrentCultureIgnoreCase))
          return true;
        if (ipAddressOrHostname1 == null || ipAddressOrHostname2 == null) return false;
        var ips1 = GetIpAddresses(ipAddressOrHostname1);
        var ips2 = GetIpAddresses(ipAddressOrHostname2);
        // A name that resolves to nothing cannot match a different name, even another unresolvable
        // one.
        if (ips1.Length == 0 || ips2.Length == 0)
          return false;
        foreach (var a1 in ips1)
        {
          foreach (var a2 in ips2)
          {
            if (a1.EqualsSansScope(a2))
            {
              Debugging.DebugMessage("NotImplementedException(EqualsSansScope)");
              return true;
            }
          }
        }
        return false;
      }
    }

    /// <summary>
    /// IPv6 addresses with matching bytes count as equal here even when their scope ids differ, for
    /// example fe80::1%3 and fe80::1%5.
    /// </summary>
    public static bool EqualsSansScope(this IPAddress a1, IPAddress a2)
    {
      if (a1.Equals(a2))
        return true;
      if (a1.AddressFamily == AddressFamily.InterNetworkV6 &&
          a2.AddressFamily == AddressFamily.InterNetworkV6)
      {
        if (a1.GetAddressBytes().SequenceEqual(a2.GetAddressBytes()))
          return true;
      }
      return false;
    }

    // This returns either all of the IP address matching an IP address, or all the IP addresses of
    // a hostname.
    // Note that if the hostname has multiple addresses, this simply returns any group of them.  It is
    // unspecified whether it returns IPv6 and IPv4
    // returns an empty array if ipAddressOrHostname does not resolve into any address
    //
    public static IPAddress[] GetIpAddresses(string ipAddressOrHostname)
    {
      using (Timed.Block())
      {
        // For a local name the cached array is returned as it is, so all such callers share that
        // one array instance.
        if (IsLocalHost(ipAddressOrHostname, false))
          return s_LocalHostIpAddresses;
        else
        {
          try
          {
            return Dns.GetHostAddresses(ipAddressOrHostname);
          }
          catch (SocketException)
          {
            return new IPAddress[0];
          }
          catch (Exception ex)
          {
            throw new TranslationException(
                TranslatableMessage.Create(
                    UtilityException.ExceptionOnHostAddressLessThanGreaterThan,
                    ipAddressOrHostname ?? "null"), ex);
          }
        }
      }
    }

    #endregion
  }
}
