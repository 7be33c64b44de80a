/*
 * Runs the Sync class against a StubWorld that holds a defect project and a CR database, and
 * checks the outcomes on both sides. CreateCR submits a CR for a defect and writes its number back
 * to the defect. SyncDefect copies fields and states between an already linked pair.
 * CreateAttachments mirrors files between the two and gathers the defect's web links into one
 * weblink.txt on the CR. Each test builds its own world in a using block, so no state carries over
 * between tests.
 */
using System.Collections;
using System.IO;
using Caltavio.BusinessLogic;
using TDAPIOLELib;
using Xunit;

namespace Caltavio.Tests
{
	public class SyncTests
	{
		[Fact]
		public void CreateCRSubmitsTheMappedDefectAndLinksBothWays()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug bug = world.NewBug("Login fails", "New");
				world.AttachToBug(bug, world.File("trace.log", "stack trace"), 1);

				string cr = world.LinkedCr(bug);

				Assert.False(string.IsNullOrEmpty(cr));
				Assert.Equal("Login fails", world.CrValue(cr, "problem_synopsis"));
				// The expected description keeps its angle brackets, ampersand and quotes, so the
				// text must reach the CR unchanged and not escaped.
				Assert.Equal("Steps: <open> & \"save\"", world.CrValue(cr, "problem_description"));
				Assert.Equal("entered", world.CrValue(cr, "crstatus"));
				Assert.Equal("Defect", world.CrValue(cr, "request_type"));
				// The link value joins server, domain and project with dots and then adds the
				// defect ID; a defect with ID 7 gives "tdserver.DEFAULT.Demo.7".
				Assert.Equal("tdserver.DEFAULT.Demo." + bug.ID, world.CrValue(cr, "td_problem"));
				Assert.Equal(new object[] { "trace.log" }, world.CrAttachments(cr).ToArray());
			}
		}

		[Fact]
		public void CreateCRWithAnUnknownSubmitFormCreatesNothing()
		{
			using (StubWorld world = new StubWorld())
			{
				world.Info.CSSubmitform = "no_such_form";
				Bug bug = world.NewBug("Crash", "New");
				Assert.False(new Sync().CreateCR(bug, world.Info, world.Log));
				// After Refresh, an empty BG_USER_01 shows that no CR number was written back to
				// the defect after the failed submit.
				bug.Refresh();
				Assert.Null(bug.get_Field("BG_USER_01"));
			}
		}

		[Fact]
		public void CreateCRThatCannotLinkTheDefectReportsAFailure()
		{
			using (StubWorld world = new StubWorld())
			{
				// Mapping problem_number to BG_USER_09 instead of BG_USER_01 breaks the write-back
				// to the defect, and CreateCR must then report false.
				world.Info.attributemap.Remove("BG_USER_01");
				world.Info.attributemap["BG_USER_09"] = "problem_number";
				Assert.False(new Sync().CreateCR(world.NewBug("Crash", "New"), world.Info, world.Log));
			}
		}

		[Fact]
		public void SyncDefectPushesPullsAndFollowsTheLifecycles()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug bug = world.NewBug("Login fails", "New");
				string cr = world.LinkedCr(bug);

				bug.set_Field("BG_DESCRIPTION", "New steps");
				bug.set_Field("BG_STATUS", "Open");
				bug.Post();
				world.SetCr(cr, "severity", "Critical");
				// With the audit time set ahead, this pass must push the new description and the
				// Open state, mapped to "assigned", to the CR, and still pull the severity from
				// it.
				world.SetAuditTime("2099-01-01 00:00:00");
				Assert.True(new Sync().SyncDefect(bug, cr, world.Info, world.Log));
				bug.Refresh();
				Assert.Equal("New steps", world.CrValue(cr, "problem_description"));
				Assert.Equal("Critical", bug.get_Field("BG_SEVERITY"));
				Assert.Equal("assigned", world.CrValue(cr, "crstatus"));

				world.SetCr(cr, "crstatus", "resolved");
				world.SetCr(cr, "problem_synopsis", "Login fails on Mondays");
				// With the audit time set back, the CR's changes win: "resolved" maps to Fixed,
				// and the new synopsis replaces the summary.
				world.SetAuditTime("2000-01-01 00:00:00");
				Assert.True(new Sync().SyncDefect(bug, cr, world.Info, world.Log));
				bug.Refresh();
				Assert.Equal("Fixed", bug.Status);
				Assert.Equal("Login fails on Mondays", bug.get_Field("BG_SUMMARY"));
			}
		}

		[Fact]
		public void SyncDefectLeavesACrOfAnotherDefectAlone()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug first = world.NewBug("First", "New");
				string cr = world.LinkedCr(first);
				Bug second = world.NewBug("Second", "New");
				world.SetAuditTime("2099-01-01 00:00:00");

				// The CR is linked to the first defect, so syncing it with the second must fail
				// and leave the CR's synopsis as it was.
				Assert.False(new Sync().SyncDefect(second, cr, world.Info, world.Log));
				Assert.Equal("First", world.CrValue(cr, "problem_synopsis"));
			}
		}

		[Fact]
		public void CreateAttachmentsCopiesEachFileOnceAndKeepsWebLinksInWeblinkTxt()
		{
			using (StubWorld world = new StubWorld())
			{
				Bug bug = world.NewBug("Login fails", "New");
				string cr = world.LinkedCr(bug);
				world.AttachToBug(bug, world.File("defect.txt", "from the defect"), 1);
				world.AttachToBug(bug, "http://wiki/login", 2);
				world.Info.csapi.get_CreateAttachmentObjectFromFileName(world.Info.theUser, cr, "attachment", "cr.txt", "CRLF",
					"", "", 0, world.File("cr.txt", "from the CR"), 11);

				Sync sync = new Sync();
				// The second call must add nothing, so copying has to skip files already present
				// on the other side.
				sync.CreateAttachments(bug, cr, world.Info, world.Log);
				sync.CreateAttachments(bug, cr, world.Info, world.Log);

				ArrayList crFiles = world.CrAttachments(cr);
				crFiles.Sort();
				Assert.Equal(new object[] { "cr.txt", "defect.txt", "weblink.txt" }, crFiles.ToArray());
				ArrayList bugFiles = sync.getArrayListFromBugAttachments(sync.getBugAttachments(bug, world.Info, world.Log), 1, world.Log);
				bugFiles.Sort();
				// weblink.txt stays on the CR only. The file made on the CR side is copied back to
				// the defect.
				Assert.Equal(new object[] { "cr.txt", "defect.txt" }, bugFiles.ToArray());
				Assert.Equal("from the CR", readBugFile(world, bug, "cr.txt"));
				Assert.Equal("http://wiki/login\r\n", weblink(world, cr));

				world.AttachToBug(bug, "http://wiki/logout", 2);
				// A longer, stale local copy of weblink.txt must not survive. The next run
				// rebuilds the file from the defect's current links and replaces it instead of
				// adding a fourth attachment.
				File.WriteAllText(sync.getAttachmentDownloadPath(cr, "weblink.txt"), "http://an/older/and/longer/list/of/links\r\n");
				sync.CreateAttachments(bug, cr, world.Info, world.Log);
				Assert.Equal("http://wiki/login\r\nhttp://wiki/logout\r\n", weblink(world, cr));
				Assert.Equal(3, world.CrAttachments(cr).Count);
			}
		}

		/// <summary>
		/// Matches on get_Name(1), but loads the file into the world's download folder and opens it
		/// under get_Name(0). Returns null when no attachment has that name.
		/// </summary>
		private static string readBugFile(StubWorld world, Bug bug, string name)
		{
			foreach (TDAPIOLELib.Attachment att in bug.Attachments.NewList(""))
			{
				if (att.get_Name(1) == name)
				{
					ExtendedStorage storage = att.AttachmentStorage;
					storage.ClientPath = Path.Combine(world.Root, "download");
					return File.ReadAllText(Path.Combine(storage.Load(att.get_Name(0), true), att.get_Name(0)));
				}
			}
			return null;
		}

		/// <summary>
		/// Asks for exactly one weblink.txt attachment on the CR's full name, so a duplicate fails
		/// the test. It then decodes the CR attachment's bytes as UTF-8.
		/// </summary>
		private static string weblink(StubWorld world, string cr)
		{
			CSLIBLib.csQueryData links = world.Info.csapi.get_QueryStringData(world.Info.theUser, "objectdetail",
				"is_attachment_of('" + world.Info.csapi.get_FullNameOfChangeRequest(world.Info.theUser, cr) + "') and attachment_name='weblink.txt'",
				"cvid");
			Assert.Equal(1, links.DataSize);
			return System.Text.Encoding.UTF8.GetString(new Sync().readCRAttachmentIntoBuffer(links.get_DataObject(0).get_DataObject(0).Value, world.Info));
		}
	}
}
