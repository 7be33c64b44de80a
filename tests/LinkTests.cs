/*
 * Checks how link files are read and locked: a saved link read back through LinkDefinition and
 * WorkerFormatter, a link with one attribute entry removed, malformed and missing files, and the
 * per-link sync mutex. The mutex checks take locks on other threads. A .NET Mutex owned by a
 * thread can be acquired again by that same thread, so a lock left held would not show up on the
 * test thread.
 */
using System.IO;
using System.Threading;
using Caltavio.BusinessLogic;
using Caltavio.Profile;
using Xunit;

namespace Caltavio.Tests
{
	public class LinkTests
	{
		[Fact]
		public void SavedLinkReadsBackThroughLinkDefinitionAndWorkerFormatter()
		{
			using (StubWorld world = new StubWorld())
			{
				string text = File.ReadAllText(world.LinkFile);
				// The passwords are stored so that their text does not appear in the file, yet
				// they read back unchanged.
				Assert.DoesNotContain("td-secret", text);
				Assert.DoesNotContain("cs-secret", text);

				LinkDefinition read = new LinkDefinition(world.LinkFile, world.Log);
				Assert.Equal("td-secret", read.td_password);
				Assert.Equal("cs-secret", read.cs_password);
				Assert.Equal(new[] { "BG_DESCRIPTION", "problem_description", "SYNC_TD2CCM" }, (string[])read.attrMapping[2]);
				Assert.Equal(new[] { "resolved", "Fixed" }, (string[])read.statusMapping_CCM2TD[2]);
				Assert.Equal(new[] { "Fixed", "resolved" }, (string[])read.statusMapping_TD2CCM[2]);
				Assert.Equal("1", read.op_syncTime);

				WorkerFormatter info = world.Info;
				Assert.Equal("td-secret", info.TDpassword);
				Assert.Equal("cs-secret", info.CSpassword);
				Assert.Equal("problem_description", info.attributemap["BG_DESCRIPTION"]);
				Assert.Equal("SYNC_CCM2TD", info.syncMethodMap["BG_USER_01"]);
				Assert.Equal("Fixed", info.csstatusmap["resolved"]);
				Assert.Equal("concluded", info.tdstatusmap["Closed"]);
				Assert.Equal(new object[] { "Rejected" }, info.notSyncTdStates.ToArray());
				Assert.Equal("1", info.synctime);
				Assert.Equal("Minutes", info.synctimeunit);
				Assert.Equal("BG_USER_01", info.GetCRFieldName());

				// The CR attributes to fetch are joined by '|'. The list starts with the CR
				// number, includes td_problem, has no None entry and names nothing twice.
				string list = info.getNeededCRAttributeList();
				Assert.StartsWith("problem_number|", list);
				Assert.Contains("|td_problem", list);
				Assert.DoesNotContain("None", list);
				// Equal counts for the split list and its set mean there are no duplicates.
				Assert.Equal(list.Split('|').Length, new System.Collections.Generic.HashSet<string>(list.Split('|')).Count);
			}
		}

		[Fact]
		public void AnAttributeEntryWithoutASyncTypeIsSkipped()
		{
			using (StubWorld world = new StubWorld())
			{
				// Removing the synctype entry of BG_SEVERITY drops only that mapping; the other
				// entries are still read.
				File.WriteAllText(world.LinkFile, File.ReadAllText(world.LinkFile).Replace("<entry synctype=\"BG_SEVERITY\">SYNC_CCM2TD</entry>", ""));
				WorkerFormatter info = new WorkerFormatter(world.LinkFile, world.Log);
				Assert.True(info.readLinkInformation());
				Assert.False(info.attributemap.ContainsKey("BG_SEVERITY"));
				Assert.Equal("problem_number", info.attributemap["BG_USER_01"]);
			}
		}

		[Fact]
		public void AMalformedLinkFileLeavesItsLockFree()
		{
			string file = Path.Combine(Path.GetTempPath(), "tdcsLinks_broken_" + System.Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(file, "<TDCSLink><section name=\"Profile\">");
			// A malformed file makes the constructor throw. After that, the file's lock must still
			// be free.
			Assert.ThrowsAny<System.Xml.XmlException>(delegate { new LinkDefinition(file, CommonLogger.Instance("Tests")); });
			MutexHelper helper = new MutexHelper(CommonLogger.Instance("Tests"));
			Mutex lockOfTheFile = null;
			// The lock is taken on another thread, since the test thread could already own the
			// mutex and would get it again anyway.
			Thread other = new Thread(delegate()
			{
				lockOfTheFile = helper.acquireMutex("Elvator.Integration.tdcs.LinkFile." + Path.GetFileName(file), 100);
				if (lockOfTheFile != null)
					helper.freeLinkFileMutex(lockOfTheFile, Path.GetFileName(file));
			});
			other.Start();
			other.Join();
			Assert.NotNull(lockOfTheFile);
		}

		[Fact]
		public void MissingLinkFileIsNotRead()
		{
			WorkerFormatter info = new WorkerFormatter(Path.Combine(Path.GetTempPath(), "no-such-link.xml"), CommonLogger.Instance("Tests"));
			Assert.False(info.readLinkInformation());
		}

		[Fact]
		public void SyncMutexOfALinkIsHeldByOneThreadAtATime()
		{
			MutexHelper helper = new MutexHelper(CommonLogger.Instance("Tests"));
			string link = "tdcsLinks_mutex_" + System.Guid.NewGuid().ToString("N") + ".xml";
			ManualResetEvent held = new ManualResetEvent(false), release = new ManualResetEvent(false);
			Thread holder = new Thread(delegate()
			{
				Mutex m = helper.acquireSyncMutexWait(link);
				held.Set();
				release.WaitOne();
				helper.freeSyncMutex(m, link);
			});
			holder.Start();
			held.WaitOne();
			// While the holder thread owns the link's sync mutex, an immediate attempt gives null
			// instead of waiting.
			Assert.Null(helper.acquireSyncMutexImmediately(link));
			release.Set();
			holder.Join();
			// After the holder frees the mutex, it can be taken at once.
			Mutex again = helper.acquireSyncMutexImmediately(link);
			Assert.NotNull(again);
			helper.freeSyncMutex(again, link);
		}
	}
}
