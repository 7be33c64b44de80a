/*
 * Runs the service's real worker loop against a StubWorld and judges it by the lines it writes to
 * the link's log file. A cycle starts a WorkerInstance, waits for its "go to sleep" line, disposes
 * it and then waits for "thread terminated". The log is shared by all tests in the build folder,
 * so every wait counts the lines first and then waits for that count plus one. After the cycle,
 * the tests read the defects and CRs to check what it did. One test instead runs the whole service
 * under mono-service in a folder of its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Caltavio.BusinessLogic;
using Caltavio.Service;
using CSLIBLib;
using TDAPIOLELib;
using Xunit;

namespace Caltavio.Tests
{
	/// <summary>
	/// The sync run as the service runs it: a WorkerInstance started on the link file runs
	/// WorkerThreadDisperse, whose first cycle starts at once.
	/// </summary>
	public class ServiceTests
	{
		/// <summary>
		/// The per-link log sits under the build folder and is named after the link, so it still
		/// holds the lines of earlier tests.
		/// </summary>
		private static string linkLog(StubWorld world)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", world.Info.LinkName + ".txt");
		}

		private static int count(StubWorld world, string text)
		{
			return count(linkLog(world), text);
		}

		/// <summary>
		/// Counts occurrences of the text taken literally, through Regex.Escape. A missing file
		/// counts as zero.
		/// </summary>
		private static int count(string file, string text)
		{
			if (!File.Exists(file))
				return 0;
			// Shared for writing, so that the worker's logger can go on appending meanwhile.
			using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				return Regex.Matches(reader.ReadToEnd(), Regex.Escape(text)).Count;
		}

		private static void waitFor(StubWorld world, string text, int atLeast)
		{
			waitFor(linkLog(world), text, atLeast);
		}

		/// <summary>
		/// Polls every 200 ms and fails the test if the wanted count is not reached within 90
		/// seconds.
		/// </summary>
		private static void waitFor(string file, string text, int atLeast)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (count(file, text) < atLeast)
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(90), "no '" + text + "' in " + file);
				Thread.Sleep(200);
			}
		}

		/// <summary>
		/// Starts the link's worker, waits until its first cycle is over, and stops it.
		/// </summary>
		private static void runCycle(StubWorld world)
		{
			// Counted before the start, because earlier cycles of the same link already left such
			// lines.
			int before = count(world, "go to sleep");
			WorkerInstance worker = new WorkerInstance(new WorkerFormatter(world.LinkFile, world.Log));
			worker.StartService();
			waitFor(world, "go to sleep", before + 1);
			stop(worker, world);
		}

		/// <summary>
		/// Stops the worker and waits until its thread has ended.
		/// </summary>
		private static void stop(WorkerInstance worker, StubWorld world)
		{
			int ended = count(world, "thread terminated");
			worker.Dispose();
			waitFor(world, "thread terminated", ended + 1);
		}

		[Fact]
		public void ACycleCreatesCRsForSyncedDefectsOnly()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug synced = world.NewBug("Login fails", "New");
				world.AttachToBug(synced, world.File("trace.log", "stack trace"), 1);
				// Rejected is a state the link does not sync, so no CR may be created for this
				// defect.
				Bug rejected = world.NewBug("Not a bug", "Rejected");

				runCycle(world);

				string cr = world.CrOf(synced);
				Assert.Equal("Login fails", world.CrValue(cr, "problem_synopsis"));
				Assert.Equal("tdserver.DEFAULT.Demo." + synced.ID, world.CrValue(cr, "td_problem"));
				Assert.Equal(new object[] { "trace.log" }, world.CrAttachments(cr).ToArray());
				Assert.Null(world.CrOf(rejected));
				// A finished cycle stores its finish time.
				Assert.NotEqual("", new Sync().getLastSyncFinishTime(world.Root, world.Info, world.Log));
			}
		}

		[Fact]
		public void ChangesOnBothSidesReachTheOtherSideOnTheNextCycle()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug bug = world.NewBug("Login fails", "New");
				runCycle(world);
				string cr = world.CrOf(bug);

				// The description goes from defect to CR, while severity and state go from CR to
				// defect, with resolved mapped to Fixed.
				bug.set_Field("BG_DESCRIPTION", "Press F5 first");
				bug.Post();
				world.SetCr(cr, "severity", "Critical");
				world.SetCr(cr, "crstatus", "resolved");
				world.SetAuditTime("2000-01-01 00:00:00");
				runCycle(world);

				bug.Refresh();
				Assert.Equal("Press F5 first", world.CrValue(cr, "problem_description"));
				Assert.Equal("Critical", bug.get_Field("BG_SEVERITY"));
				Assert.Equal("Fixed", bug.Status);
			}
		}

		[Fact]
		public void ACrChangedAloneIsFoundThroughTheLastSyncTime()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug bug = world.NewBug("Login fails", "New");
				runCycle(world);
				string cr = world.CrOf(bug);
				// Backdating every defect's BG_VTS keeps the defect query from finding this
				// defect. The CR's severity change can then only arrive through the modified-CR
				// query and the last sync time.
				world.Td("UPDATE BUG SET BG_VTS = '2000-01-01 00:00:00'");
				world.SetCr(cr, "severity", "Low");

				runCycle(world);

				bug.Refresh();
				Assert.Equal("Low", bug.get_Field("BG_SEVERITY"));
			}
		}

		[Fact]
		public void NewCrsOfTheCustomQueryBecomeLinkedDefects()
		{
			StubWorld.Link link = StubWorld.NewLink();
			// Turns on the change-server custom query, so new CRs matching it are imported as
			// defects.
			link.cs_querystate = true;
			link.cs_queryvalue = "(cvtype='problem') and (request_type='Defect')";
			using (StubWorld world = new StubWorld(link))
			{
				csObjectVector form = world.Info.csapi.get_SubmitCRData(world.Info.theUser, "problem_submit");
				form.get_DataObjectbyName("request_type").Value = "Defect";
				form.get_DataObjectbyName("problem_synopsis").Value = "Printing is slow";
				form.get_DataObjectbyName("severity").Value = "High";
				string cr = world.Info.csapi.get_SubmitCR(world.Info.theUser, form);
				world.Info.csapi.get_CreateAttachmentObjectFromFileName(world.Info.theUser, cr, "attachment", "spool.txt", "CRLF",
					"", "", 0, world.File("spool.txt", "spooler output"), 14);

				runCycle(world);

				Bug bug = null;
				// The list is in ID order, so after the loop bug is the defect with the highest
				// ID, the one the cycle created.
				foreach (Bug each in world.Info.td.BugFactory.NewList(""))
					bug = each;
				Assert.NotNull(bug);
				// BG_USER_01 is the link's CR field, so the new defect holds the CR number there,
				// and the CR points back to the defect.
				Assert.Equal(cr, bug.get_Field("BG_USER_01"));
				Assert.Equal("Printing is slow", bug.get_Field("BG_SUMMARY"));
				Assert.Equal("High", bug.get_Field("BG_SEVERITY"));
				Assert.Equal("New", bug.Status);
				Assert.True(bug.HasAttachment);
				Assert.Equal("tdserver.DEFAULT.Demo." + bug.ID, world.CrValue(cr, "td_problem"));
			}
		}

		[Fact]
		public void AnUnknownCrNumberIsDisabledAndThenSkipped()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug linked = world.NewBug("Linked", "New");
				runCycle(world);
				Bug orphan = world.NewBug("Orphan", "New");
				// A CR number that the change server does not have.
				orphan.set_Field("BG_USER_01", "999");
				orphan.Post();

				runCycle(world);
				string file = Path.Combine(world.Root, "LinkFiles", "DisabledSyncItems", "tdcsLinks_001_disabled.xml");
				Assert.Contains("ID=\"999_" + orphan.ID + "\"", File.ReadAllText(file));
				int skipped = count(world, "Skipping sync for CR 999");

				runCycle(world);
				// Exactly one more skip line appears, because the third cycle skips the pair that
				// the second cycle recorded as disabled.
				Assert.Equal(skipped + 1, count(world, "Skipping sync for CR 999"));
			}
		}

		[Fact]
		public void ALinkOfAnotherVersionOrWithoutANumericSyncTimeEndsItsWorkerOnly()
		{
			StubWorld.Link link = StubWorld.NewLink();
			// A link saved with the older version number makes its worker thread end.
			link.currentVersion = LinkDefinition.Version_tdcs32;
			using (StubWorld world = new StubWorld(link))
			{
				int ended = count(world, "thread terminated"), notANumber = count(world, "Sync Time is not a number: soon");
				WorkerInstance worker = new WorkerInstance(new WorkerFormatter(world.LinkFile, world.Log));
				worker.StartService();
				waitFor(world, "thread terminated", ended + 1);
				MutexHelper helper = new MutexHelper(world.Log);
				// The ended worker leaves the link's sync mutex free.
				Mutex mutex = helper.acquireSyncMutexImmediately("tdcsLinks_001.xml");
				Assert.NotNull(mutex);
				helper.freeSyncMutex(mutex, "tdcsLinks_001.xml");
				worker.Dispose();

				link.currentVersion = LinkDefinition.Version_current;
				// A sync time that is not a number also ends the worker, and the value is logged.
				link.op_syncTime = "soon";
				link.save(world.LinkFile);
				worker = new WorkerInstance(new WorkerFormatter(world.LinkFile, world.Log));
				worker.StartService();
				waitFor(world, "thread terminated", ended + 2);
				Assert.Equal(notANumber + 1, count(world, "Sync Time is not a number: soon"));
				worker.Dispose();
			}
		}

		/// <summary>
		/// A malformed link file beside a good one, in a program folder of their own, with the
		/// service started and stopped as the README does.
		/// </summary>
		[Fact]
		public void AMalformedLinkFileLeavesTheScanAndTheOtherWorkersRunning()
		{
			using (StubWorld world = new StubWorld())
			{
				string app = Path.Combine(world.Root, "app");
				Directory.CreateDirectory(Path.Combine(app, "LinkFiles"));
				// The service runs from copies of the built assemblies in a fresh folder, so its
				// logs start empty and counts there are absolute.
				foreach (string name in new[] { "BusinessLogic.dll", "CSLIBLib.dll", "TDAPIOLELib.dll", "Mono.Data.Sqlite.dll", "CaltavioService.exe", "mono-service.exe" })
					File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(app, name));
				File.Copy(world.LinkFile, Path.Combine(app, "LinkFiles", "tdcsLinks_001.xml"));
				// tdcsLinks_000.xml is cut off mid-element. The service must log it as not started
				// and still start the worker of tdcsLinks_001.xml.
				File.WriteAllText(Path.Combine(app, "LinkFiles", "tdcsLinks_000.xml"), "<TDCSLink><section name=\"Profile\">");
				ProcessStartInfo start = new ProcessStartInfo("mono", "mono-service.exe -l:" + Path.Combine(world.Root, "service.lock") + " -d:" + app + " " + Path.Combine(app, "CaltavioService.exe"));
				start.UseShellExecute = false;
				start.WorkingDirectory = app;
				Process service = Process.Start(start);
				string linkLog = Path.Combine(app, "logs", world.Info.LinkName + ".txt");
				waitFor(Path.Combine(app, "logs", "SyncServiceLog.txt"), "tdcsLinks_000.xml: Unable to Start Process", 1);
				waitFor(linkLog, "go to sleep", 1);
				// The kill command with no signal option sends SIGTERM. Process.Kill is used only
				// if the service does not exit within 90 seconds.
				Process.Start("kill", service.Id.ToString()).WaitForExit();
				bool exited = service.WaitForExit(90000);
				if (!exited)
					service.Kill();
				Assert.True(exited);
				// A single termination line means the good link's worker was stopped once, at
				// shutdown.
				Assert.Equal(1, count(linkLog, "thread terminated"));
			}
		}

		[Fact]
		public void AFailedConnectionEndsTheCycleAndTheNextOneRuns()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug bug = world.NewBug("Login fails", "New");
				string good = File.ReadAllText(world.LinkFile);
				// Blanking the change server's name makes every connection fail, and a sync time
				// of 0 lets the cycles follow each other without a wait.
				File.WriteAllText(world.LinkFile, good.Replace(">csserver<", "> <").Replace("<entry name=\"Sync Time\">1<", "<entry name=\"Sync Time\">0<"));
				int failed = count(world, "Connection failed");
				int slept = count(world, "go to sleep");
				WorkerInstance worker = new WorkerInstance(new WorkerFormatter(world.LinkFile, world.Log));
				worker.StartService();
				// Two failures show that a failed cycle ends and the worker goes on to run
				// another.
				waitFor(world, "Connection failed", failed + 2);
				Assert.Null(world.CrOf(bug));

				// File.Replace swaps the good file in as a whole, so the link file is never
				// half-written when read. The test relies on a later cycle reading it again and
				// syncing the defect.
				File.WriteAllText(world.LinkFile + ".new", good);
				File.Replace(world.LinkFile + ".new", world.LinkFile, null);
				waitFor(world, "go to sleep", slept + 1);
				stop(worker, world);
				Assert.NotNull(world.CrOf(bug));
			}
		}
	}
}
