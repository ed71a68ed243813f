/*
 * Drives the phone app through scripted steps against a TitanServer started for each test, then
 * checks the screen dumps that PhoneRun returns and the server's Store. Every test logs in through
 * Tasks, so r[12] is the task list and each later step adds one screen. The tests cover the
 * open-task list and its refresh, a task's detail leading to a prefilled work performance,
 * realizing a task with a note and attachments, and the rule that attachments are required.
 */
extern alias server;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using server::Titan.Server;
using Xunit;

namespace Titan.Tests
{
    // Issue 7: my open tasks, a task's detail, and realizing a task with a note and attachments.
    public class TaskTests
    {
        // Logged in as the administrator with the task list open (its screen is the 13th, r[12]).
        static string[] Tasks(TitanServer s, params string[] then)
        {
            // The menu steps come first so that every caller's steps run on the task list; Concat
            // keeps the caller's steps in their order.
            return PhoneRun.Login(s.BaseUrl, new[] { "menu", "row ListViewMenu Úlohy" }.Concat(then).ToArray());
        }

        [Fact]
        public void ListsMyOpenTasksAndRefreshes()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // The phone waits on the open list while a new task arrives on the server, then the list is pulled.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), 12, () =>
                {
                    // The row is added under a lock on the Store, so the insert cannot interleave
                    // with other code that takes the same lock.
                    lock (s.Store) s.Store.Tasks.Add(new TaskRow { IdUser = 1, Task = new server::Api.Class.Task { id = 9, id_job = 1, name = "Nová úloha", date = new System.DateTime(2026, 12, 9), number_job = "Z-2026-001" } });
                }, Tasks(s, "pull LvTask"));
                // Only the administrator's unrealized tasks are listed, here 01.12 before 05.12;
                // r[12] is taken before the pull, so the new task is not in it yet.
                Assert.Contains("ListView[LvTask] 2 rows\n  #0 Výmena filtra | 01.12.2026 | Z-2026-001\n  #1 Kontrola regálov | 05.12.2026 | Z-2026-003\n", r[12]);
                Assert.DoesNotContain("Mazanie ložísk", r[12]); // realized
                Assert.DoesNotContain("Inventúra náradia", r[12]); // another user's
                Assert.Contains("ListView[LvTask] 3 rows", r[13]);
                Assert.Contains("#2 Nová úloha | 09.12.2026 | Z-2026-001", r[13]);
            }
        }

        [Fact]
        public void DetailStartsAWorkPerformancePrefilledWithTheTask()
        {
            using (TitanServer s = TitanServer.Start())
            {
                s.Store.WorkPerformances.Clear(); // nothing running, so the page takes the prefill
                // r[13] is the detail after the row is picked, and r[15] is the work performance
                // page once the wait lets it load.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Tasks(s, "row LvTask Kontrola regálov", "tap BtnAddWorkPerformance", "wait 1"));
                Assert.Contains("== Úloha (PageTaskDetail) ==", r[13]);
                Assert.Contains("Label[LblNumberJob] \"Z-2026-003\"", r[13]);
                Assert.Contains("Label[LblDesc] \"Skontrolovať kotvenie regálov v hale B.\"", r[13]);
                Assert.Contains("(PageWorkPerformance)", r[15]);
                Assert.Contains("Entry[TxJobName] \"Montáž regálov\"", r[15]);
                Assert.Contains("Entry[TxTaskName] \"Kontrola regálov\"", r[15]);
            }
        }

        [Fact]
        public void RealizingSendsTheNoteAndAttachmentsAndTheTaskLeavesTheList()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // With the 10-byte limit set below, the 4-byte photo and the 3-byte document pass,
                // and the 100-byte file is refused.
                string home = PhoneRun.NewHome(), photo = Path.Combine(home, "foto.jpg"), doc = Path.Combine(home, "protokol.pdf"), big = Path.Combine(home, "velky.pdf");
                File.WriteAllText(photo, "jpeg");
                File.WriteAllText(doc, "pdf");
                File.WriteAllText(big, new string('x', 100));
                s.Store.AttachmentMaxBytes = 10; // the server refuses the third file
                // The first save sends what fits and shows the error for the big file. That file
                // is then deleted, and a second save completes the task.
                string[] r = PhoneRun.Run(home, Tasks(s, "tap LvTask Výmena filtra", "type TxNote Filter vymenený", "tap BtnFileAddCamera", "photo " + photo,
                    "type TxName Fotka", "tap BtnSave", "tap BtnFileAdd", "photo " + doc, "tap BtnSave", "tap BtnFileAdd", "photo " + big, "tap BtnSave",
                    "tap BtnSave", "wait 1", "answer Ok", "tap velky.pdf", "tap BtnDelete", "answer Áno, vymazať", "tap BtnSave", "wait 1"));
                Assert.Contains("== Ukončiť úlohu (PageTaskRealize) ==", r[13]);
                Assert.Contains("Label \"Fotka\"", r[21]);
                Assert.Contains("Label \"protokol.pdf\"", r[21]);
                Assert.Contains("!! Chyba: Súbor: velky.pdf nebolo možné odoslať!", r[26]);
                Assert.DoesNotContain("Label \"Fotka\"", r[27]); // sent: only the refused file is left to send
                Assert.Contains("Label \"velky.pdf\"", r[27]);
                Assert.Contains("ListView[LvTask] 1 rows\n  #0 Kontrola regálov", r[32]); // the retry does not realize the task again
                Assert.DoesNotContain("!!", r[32]);

                // On the server, task 1 is realized with the note. Its files hang on the work
                // performance made for it (type_parent 7), in the order they were added, and the
                // refused file is absent.
                TaskRow task = s.Store.Tasks.Find(t => t.Task.id == 1);
                Assert.True(task.Realized);
                Assert.Equal("Filter vymenený", task.Note);
                server::Api.Class.WorkPerformance wp = s.Store.WorkPerformances.Single(w => w.id_task == 1);
                List<server::Api.Class.Attachment> files = s.Store.Attachments.Where(a => a.id_parent == wp.id && a.type_parent == 7).OrderBy(a => a.order).ToList();
                Assert.Equal(new[] { "Fotka", "protokol.pdf" }, files.Select(a => a.name));
                Assert.Equal("pdf", System.Text.Encoding.UTF8.GetString(files[1].filebytes));
            }
        }

        [Fact]
        public void RequiredAttachmentsStopTheRealisation()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Setting constant 170 to this text makes the realize page demand attachments, as
                // the error asserted below shows.
                s.Store.Constants.Find(k => k.id == 170).text = "áno";
                // Saving with no files fails at r[15]. After Ok the page stays (r[16]), and Cancel
                // returns to the list with both tasks still open.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Tasks(s, "tap LvTask Výmena filtra", "tap BtnSave", "wait 1", "answer Ok", "tap BtnCancel"));
                Assert.Contains("!! Chyba: Musíte pridať prílohy!", r[15]);
                Assert.Contains("Button[BtnSave] \"Potvrdiť\"", r[16]);
                Assert.Contains("ListView[LvTask] 2 rows", r[17]);
                Assert.False(s.Store.Tasks.Find(t => t.Task.id == 1).Realized);
            }
        }
    }
}
