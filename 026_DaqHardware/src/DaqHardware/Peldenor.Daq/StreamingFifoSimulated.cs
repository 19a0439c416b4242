// The simulated FIFO that Daq2401Demo.Arm creates, a StreamingFifo: while started it queues one row of
// simulated values (0..10, as the demo's EasyScan gives) per scan-group channel at the scan rate. The demo
// fires the triggers itself.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Peldenor.Daq
{
	internal class StreamingFifoSimulated : StreamingFifo
	{
		private readonly List<Channel> _scanGroup;
		private readonly double _scanRate;
		private readonly ConcurrentQueue<double[]> _rows = new ConcurrentQueue<double[]>();
		private readonly Random _random = new Random();
		private Timer _timer;

		internal StreamingFifoSimulated(List<Channel> scanGroup, double scanRate, Trigger startTrigger, Trigger stopTrigger, ThermocoupleUnits units)
		{
			_scanGroup = new List<Channel>(scanGroup);
			_scanRate = scanRate;
		}

		internal override void Start()
		{
			int period = Math.Max(1, (int)(1000 / _scanRate));
			_timer = new Timer(state => Scan(), null, period, period);
		}

		internal override void Stop()
		{
			_timer?.Dispose();
			_timer = null;
		}

		public override int Count
		{
			get { return _rows.Count; }
		}

		public override double[] Dequeue()
		{
			double[] row;
			return _rows.TryDequeue(out row) ? row : new double[0];
		}

		private void Scan()
		{
			double[] row = new double[_scanGroup.Count];
			lock (_random)
			{
				for (int i = 0; i < row.Length; i++)
					row[i] = _random.Next(0, 11);
			}
			_rows.Enqueue(row);
		}
	}
}
