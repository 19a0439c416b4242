// The OM-DAQ library's channel table: only the member the built path calls, ChannelComparer
// (Daq2401Demo.SetScanGroup), which orders a scan group by channel number.
using System;

namespace Peldenor.Daq
{
	internal class ChannelInfo
	{
		internal static readonly Comparison<Channel> ChannelComparer = (a, b) => a.Number.CompareTo(b.Number);
	}
}
