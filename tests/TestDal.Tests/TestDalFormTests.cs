/*
 * Shows the form, clicks its test button, splits the results list into steps at empty entries, and
 * checks each step's header lines and reported rows. It then clicks exit and expects the form
 * disposed. Private controls are read by reflection through Control<T>.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TestDal.Tests
{
    /// <summary>
    /// The real TestDalForm under Mono and Xvfb, on devdb.example through the OLE DB stand-in
    /// (ODBCINI pointing at stubs/odbc.ini).
    /// </summary>
    public class TestDalFormTests
    {
        [Fact]
        public void TestListsInsertsUpdatesAndDeletes_ExitCloses()
        {
            TestDalForm form = new TestDalForm();
            form.Show();
            Control<Button>(form, "btn_test").PerformClick();

            // The list holds four steps, each ended by an empty entry but the last.
            List<List<string>> steps = new List<List<string>> { new List<string>() };
            foreach (object item in Control<ListBox>(form, "listbox_results").Items)
            {
                // An empty entry opens a new step, so three separators give four steps; for
                // example "A","","B" yields [[A],[B]].
                if ((string)item == "") steps.Add(new List<string>());
                else steps.Last().Add((string)item);
            }
            Assert.Equal(4, steps.Count);
            Assert.Equal(new[] { "-> Select * from VALX", "EXECUTE_OK" }, steps[0].Take(2));
            Assert.Equal(new[] { "-> Insert into VALX", "Insert OK." }, steps[1].Take(2));
            Assert.Contains("\tOleDb10,OleDb20,OleDb30,OleDb40", steps[1]);
            Assert.Equal(new[] { "-> Update VALX", "Update OK." }, steps[2].Take(2));
            Assert.Contains("\tOleDb10,OleDb20,OleDb30,OleDb40_u", steps[2]);
            // After the update the old row must be gone, not merely joined by the changed one.
            Assert.DoesNotContain("\tOleDb10,OleDb20,OleDb30,OleDb40", steps[2]);
            Assert.Equal(new[] { "-> Delete from VALX", "Delete OK." }, steps[3].Take(2));
            // Delete's rows must match the first listing minus rows starting "\tOleDb10,", in the
            // same order.
            Assert.Equal(steps[0].Skip(2).Where(r => !r.StartsWith("\tOleDb10,")), steps[3].Skip(2));

            Control<Button>(form, "btn_exit").PerformClick();
            Assert.True(form.IsDisposed);
        }

        static T Control<T>(Form form, string name)
        {
            // Reads a non-public instance field by name; if no such field exists, GetField returns
            // null and GetValue throws.
            return (T)typeof(TestDalForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }
    }
}
