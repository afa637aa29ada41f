using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

// The driver state and the interface list are the machine's: no two tests touch them at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dorlaTor.PSSDK.Tests
{
	/// <summary>What this machine's own tools say of its interfaces, to hold the library's answers against.</summary>
	static class Machine
	{
		// libc's own system(): Mono's Process now and then never reaps a child that has ended here.
		[DllImport("libc")]
		static extern int system(string Command);

		public static string Sh(string Command)
		{
			string Out = Path.GetTempFileName();
			try {
				int Status = system("(" + Command + ") >" + Out + " 2>&1");
				string Text = File.ReadAllText(Out);
				if (Status != 0) throw new Exception(Command + ": " + Text);
				return Text;
			} finally {
				File.Delete(Out);
			}
		}

		public static string[] Interfaces()
		{
			return Directory.GetDirectories("/sys/class/net").Select(Path.GetFileName).OrderBy(n => n).ToArray();
		}

		/// <summary>Address and mask of each IPv4 address of the interface, as `ip addr` lists them.</summary>
		public static string[] Ipv4(string Name)
		{
			return Sh("ip -4 -o addr show dev " + Name).Split('\n').Where(l => l.Contains(" inet ")).Select(l => {
				string[] Cidr = l.Split(new[] { " inet " }, StringSplitOptions.None)[1].Split(' ')[0].Split('/');
				uint Mask = Cidr[1] == "0" ? 0 : uint.MaxValue << (32 - int.Parse(Cidr[1]));
				return Cidr[0] + "/" + (Mask >> 24) + "." + (Mask >> 16 & 255) + "." + (Mask >> 8 & 255) + "." + (Mask & 255);
			}).ToArray();
		}

		public static string[] Gateways(string Name)
		{
			return Sh("ip -4 route show dev " + Name).Split('\n').Where(l => l.Contains(" via "))
				.Select(l => l.Split(new[] { " via " }, StringSplitOptions.None)[1].Split(' ')[0]).ToArray();
		}

		public static string[] DnsServers()
		{
			return File.ReadAllLines("/etc/resolv.conf").Where(l => l.StartsWith("nameserver"))
				.Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1]).ToArray();
		}

		public static string Sys(string Name, string Attr)
		{
			return File.ReadAllText("/sys/class/net/" + Name + "/" + Attr).Trim();
		}

		/// <summary>Adds a veth pair for the test's own use; Dispose deletes it.</summary>
		public sealed class Veth : IDisposable
		{
			public const string Name = "pstest0", Peer = "pstest1";
			public Veth() { Sh("ip link del " + Name + " 2>/dev/null; ip link add " + Name + " type veth peer name " + Peer); }
			public void Dispose() { Sh("ip link del " + Name + " 2>/dev/null || true"); }
		}
	}
}
