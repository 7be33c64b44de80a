/*
 * Drives Sync one call at a time against a StubWorld, checking how a defect and its CR are synced,
 * disabled or skipped, and how the change-server and defect queries are built. Each simulated
 * cycle is a fresh Sync that first loads the disabled-item XML, so what one cycle writes to
 * tdcsLinks_001_disabled.xml decides what the next one does. Disabled pairs are found there as
 * Problem elements whose ID joins the CR number and the defect ID with an underscore. Their
 * IsFixed attribute tells whether the next cycle skips the pair (False) or tries it again (True).
 * The last test covers the stored start and finish times of a sync.
 */
using System.Collections;
using System.IO;
using System.Xml;
using Caltavio.BusinessLogic;
using TDAPIOLELib;
using Xunit;

namespace Caltavio.Tests
{
	public class DisabledAndQueryTests
	{
		/// <summary>
		/// A new Sync stands for one service cycle, and the disabled items are loaded before any
		/// SyncDefect call so that pairs disabled by earlier cycles are known.
		/// </summary>
		private static Sync newCycle(StubWorld world)
		{
			Sync sync = new Sync();
			sync.LoadXmlForDisabledSyncItem(world.Info, world.Log);
			return sync;
		}

		/// <summary>
		/// Reads the file from disk each time, so it sees what the last SyncDefect wrote.
		/// SelectSingleNode gives null when no Problem has that ID.
		/// </summary>
		private static XmlElement problem(StubWorld world, string id)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(world.Root, "LinkFiles", "DisabledSyncItems", "tdcsLinks_001_disabled.xml"));
			return (XmlElement)doc.SelectSingleNode("//Problem[@ID='" + id + "']");
		}

		[Fact]
		public void AnUnknownCrIsDisabledAndSkippedUntilFixed()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug linked = world.NewBug("Linked", "New");
				string cr = world.LinkedCr(linked);
				Bug orphan = world.NewBug("Orphan", "New");

				Sync sync = newCycle(world);
				// The linked pair syncs, but CR 999 does not exist, so its pair fails and is
				// written down with IsFixed False.
				Assert.True(sync.SyncDefect(linked, cr, world.Info, world.Log));
				Assert.False(sync.SyncDefect(orphan, "999", world.Info, world.Log));
				Assert.Equal("False", problem(world, "999_" + orphan.ID).GetAttribute("IsFixed"));

				sync = newCycle(world);
				// In the next cycle the pair is skipped: the call returns false again, but
				// skipping does not set hasError.
				Assert.False(sync.SyncDefect(orphan, "999", world.Info, world.Log));
				Assert.False(sync.hasError);

				string file = sync.xmlFilePath;
				// Editing the file to say IsFixed True marks the pair for another attempt. The CR
				// is still unknown, so this time the failure sets hasError.
				File.WriteAllText(file, File.ReadAllText(file).Replace("IsFixed=\"False\"", "IsFixed=\"True\""));
				sync = newCycle(world);
				Assert.False(sync.SyncDefect(orphan, "999", world.Info, world.Log));
				Assert.True(sync.hasError);
			}
		}

		[Fact]
		public void ALockedDefectIsRecordedAsFixedSoItIsTriedAgain()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug bug = world.NewBug("Locked", "New");
				string cr = world.LinkedCr(bug);
				// A LOCKS row for the defect under another user makes the sync of this defect
				// fail.
				world.Td("INSERT INTO LOCKS (LK_OBJECT_TYPE, LK_OBJECT_KEY, LK_USER) VALUES ('BUG', '" + bug.ID + "', 'carol')");

				Sync sync = newCycle(world);
				Assert.False(sync.SyncDefect(bug, cr, world.Info, world.Log));
				// A locked defect is recorded with IsFixed True, unlike the unknown CR, so the
				// next cycle does not skip it.
				Assert.Equal("True", problem(world, cr + "_" + bug.ID).GetAttribute("IsFixed"));

				// Once the lock is gone, a fresh cycle carries the CR's new severity to the
				// defect.
				world.Td("DELETE FROM LOCKS");
				world.SetCr(cr, "severity", "Low");
				Assert.True(newCycle(world).SyncDefect(bug, cr, world.Info, world.Log));
				bug.Refresh();
				Assert.Equal("Low", bug.get_Field("BG_SEVERITY"));
			}
		}

		[Fact]
		public void AStateOutsideTheDefectListDisablesThePair()
		{
			using (StubWorld world = new StubWorld())
			{
				// Postponed is not in the BG_STATUS list, so Bug.set_Field throws the
				// InvalidListValue COMException when the mapped state is written.
				world.Info.csstatusmap["deferred"] = "Postponed";
				Bug bug = world.NewBug("Later", "New");
				string cr = world.LinkedCr(bug);
				world.SetCr(cr, "crstatus", "deferred");
				world.SetAuditTime("2000-01-01 00:00:00");

				Sync sync = newCycle(world);
				sync.SyncDefect(bug, cr, world.Info, world.Log);
				bug.Refresh();
				// The status stays unchanged, the pair is disabled with IsFixed False, and the
				// refusal counts as one special error.
				Assert.Equal("New", bug.Status);
				Assert.Equal("False", problem(world, cr + "_" + bug.ID).GetAttribute("IsFixed"));
				Assert.Equal(1, sync.specialErrCount);
			}
		}

		[Fact]
		public void AReleaseFieldIsSetByTheReleaseOfThatName()
		{
			StubWorld.Link link = StubWorld.NewLink();
			// Maps the CR's priority onto the defect's target release, one way only, from the
			// change server to the defect.
			link.attrMapping.Add(new string[] { "BG_TARGET_REL", "priority", "SYNC_CCM2TD" });
			using (StubWorld world = new StubWorld(link))
			{
				// The releases get IDs 1 and 2 in this order. The defect's release field stores an
				// ID, and get_Field turns it back into the Release.
				world.Td("INSERT INTO RELEASES (REL_NAME) VALUES ('R1')");
				world.Td("INSERT INTO RELEASES (REL_NAME) VALUES ('R2')");
				Bug bug = world.NewBug("Target", "New");
				string cr = world.LinkedCr(bug);
				world.SetCr(cr, "priority", "R2");

				Sync sync = newCycle(world);
				sync.SyncDefect(bug, cr, world.Info, world.Log);
				bug.Refresh();
				Assert.Equal("R2", ((Release)bug.get_Field("BG_TARGET_REL")).Name);

				// R9 names no release, so the field keeps R2 and an Error element for
				// BG_TARGET_REL is added under the pair's Problem.
				world.SetCr(cr, "priority", "R9");
				sync.SyncDefect(bug, cr, world.Info, world.Log);
				bug.Refresh();
				Assert.Equal("R2", ((Release)bug.get_Field("BG_TARGET_REL")).Name);
				Assert.NotNull(problem(world, cr + "_" + bug.ID).SelectSingleNode("Error[@Attribute='BG_TARGET_REL']"));
			}
		}

		[Fact]
		public void ModifiedAndNewCrsComeFromTheChangeServerQuery()
		{
			using (StubWorld world = new StubWorld())
			{
				Sync sync = new Sync();
				// One minute back, so that the CR linked below counts as modified after this time.
				string before = sync.convertDateTimeToString(System.DateTime.Now.AddMinutes(-1), world.Log);
				Bug bug = world.NewBug("Linked", "New");
				string cr = world.LinkedCr(bug);
				// A second CR, submitted without any defect link.
				CSLIBLib.csObjectVector form = world.Info.csapi.get_SubmitCRData(world.Info.theUser, "problem_submit");
				form.get_DataObjectbyName("request_type").Value = "Defect";
				string unlinked = world.Info.csapi.get_SubmitCR(world.Info.theUser, form);

				Hashtable modified = sync.getModifiedCRsAfterLastSyncTime(before, world.Info, world.Log);
				// Only the linked CR is returned, keyed by CR number, with the defect's td_problem
				// reference as its value. The unlinked CR is left out.
				Assert.Equal(new object[] { cr }, new ArrayList(modified.Keys).ToArray());
				Assert.Equal("tdserver.DEFAULT.Demo." + bug.ID, modified[cr]);
				string later = sync.convertDateTimeToString(System.DateTime.Now.AddMinutes(1), world.Log);
				Assert.Empty(sync.getModifiedCRsAfterLastSyncTime(later, world.Info, world.Log));

				// Without the custom query no new CRs are returned. With the query switched on,
				// the unlinked Defect CR is the one found.
				Assert.Empty(sync.getNewCRs(before, world.Info, world.Log));
				world.Info.CSCustomQuery = "(cvtype='problem') and (request_type='Defect')";
				world.Info.CSCustomQueryState = true;
				Assert.Equal(new object[] { unlinked }, new ArrayList(sync.getNewCRs(before, world.Info, world.Log).Keys).ToArray());
			}
		}

		[Fact]
		public void DefectQueryAndHistoryRunOnTheTestManagementServer()
		{
			using (StubWorld world = new StubWorld())
			{
				Sync sync = new Sync();
				string before = sync.convertDateTimeToString(System.DateTime.Now.AddMinutes(-1), world.Log);
				world.NewBug("Open one", "Open");
				Bug fresh = world.NewBug("New one", "New");
				// Restricts the defect query to state New, so the Open defect is not returned.
				world.Info.TDcustomQuery = "BG_STATUS = 'New'";

				// getSyncQuery gives SQL text that runs directly on the stub's BUG table through
				// world.Td.
				Recordset rows = world.Td(sync.getSyncQuery(before, world.Info, world.Log));
				Assert.Equal(1, rows.RecordCount);
				Assert.Equal(fresh.ID.ToString(), rows.get_FieldValue("BG_BUG_ID"));
				string later = sync.convertDateTimeToString(System.DateTime.Now.AddMinutes(1), world.Log);
				Assert.Equal(0, world.Td(sync.getSyncQuery(later, world.Info, world.Log)).RecordCount);

				// CheckForLatest compares a CR modify time one hour back with the defect's history
				// of one field. The test pins its result for two fields: 2 for BG_SUMMARY and 3
				// for BG_SEVERITY.
				string crTime = sync.convertDateTimeToCrModifyTimeNumber(System.DateTime.Now.AddHours(-1));
				Assert.Equal(2, sync.CheckForLatest(fresh, "BG_SUMMARY", crTime, System.DateTime.Now, world.Info, world.Log));
				Assert.Equal(3, sync.CheckForLatest(fresh, "BG_SEVERITY", crTime, System.DateTime.Now, world.Info, world.Log));
			}
		}

		[Fact]
		public void LastSyncTimesAreReadBackAndKeptAfterAnError()
		{
			using (StubWorld world = new StubWorld())
			{
				Sync sync = new Sync();
				sync.setLastSyncStartTime(world.Root, world.Info, "2026-01-02 03:04:05", world.Log);
				sync.setLastSyncFinishTime(world.Root, world.Info, "2026-01-02 03:04:05", world.Log);
				// A second start time replaces the first, while the finish time stays as it was
				// written.
				sync.setLastSyncStartTime(world.Root, world.Info, "2026-01-02 04:00:00", world.Log);
				Assert.Equal("2026-01-02 03:04:05", sync.getLastSyncFinishTime(world.Root, world.Info, world.Log));
				Assert.Equal("2026-01-02 04:00:00", sync.getLastSyncStartTime(world.Root, world.Info, world.Log));

				// With hasError set, a new finish time is not stored, so the last good finish time
				// is kept.
				sync.hasError = true;
				sync.setLastSyncFinishTime(world.Root, world.Info, "2026-01-02 04:00:00", world.Log);
				Assert.Equal("2026-01-02 03:04:05", sync.getLastSyncFinishTime(world.Root, world.Info, world.Log));
			}
		}
	}
}
