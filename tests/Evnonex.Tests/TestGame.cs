using System;
using System.IO;
using EvnonexHost;
using Xunit;

// The engine stand-in is one process-wide world, as Unity's is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evnonex.Tests
{
	/// Starts the game once per test run the way the host does, with its own data folder.
	public static class TestGame
	{
		public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "evnonex-tests-" + Environment.ProcessId);

		public static void Start()
		{
			GameHost.Start(DataPath);
		}
	}
}
