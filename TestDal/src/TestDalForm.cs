/*
 * Runs a fixed insert, update and delete sequence against one table through the Framework.Dal
 * connector when Test is clicked, listing each step and the table's rows in the list box. A select
 * follows each write, so the list shows the table as it stands after that write. A failed step
 * doesn't stop the sequence: its exception message goes into a shared StringBuilder, and all such
 * messages appear in one message box at the end. Exit closes the form.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Framework.Dal;

namespace TestDal
{
    public partial class TestDalForm : Form
    {
        public TestDalForm()
        {
            InitializeComponent();
        }



        /// <summary>
        /// The steps are order-dependent: the insert adds a row with VAL10='OleDb10', and the
        /// update and delete both pick rows by that value, so moving the delete earlier would leave
        /// the update matching no row.
        /// </summary>
        private void btn_test_Click(object sender, EventArgs e)
        {

            StringBuilder error_text = new StringBuilder("");

            // Conection with OraOLEDB
            string connectionString = @"Provider=OraOLEDB.Oracle;Data Source=devdb.example;User Id=testuser;Password=your_password;";
            // A new connector is built on each click, and every call below goes through the
            // IDataBaseConnector interface.
            IDataBaseConnector dbConnector = new OleDbDataBaseConnector(connectionString);
            
            
            
            listbox_results.Items.Add("-> Select * from VALX");
            Result result = dbConnector.ExecuteSelect("Select * from VALX");
            
            // Only this first select writes its status into the list; later steps show just an OK
            // line or nothing.
            listbox_results.Items.Add(result.Status.ToString());
            if (result.Status == Result.STATUS.EXECUTE_OK)
            {
                // Only the first table of the returned DataSet is read, and each row shows its
                // first four columns, so the table needs at least four columns or the indexer
                // throws; e.g. the inserted row displays as a tab, then
                // OleDb10,OleDb20,OleDb30,OleDb40.
                DataTable dt = result.ResultDataSet.Tables[0];
                for (int i = 0; i < dt.Rows.Count;i++)
                {
                    string text = "\t" + dt.Rows[i][0] + "," + dt.Rows[i][1] + "," + dt.Rows[i][2] + "," + dt.Rows[i][3];
                    listbox_results.Items.Add(text);
                }
            }
            else
            {
                // The failure message is only collected here, and execution continues with the
                // insert.
                error_text.Append("Error on select. ").Append(result.ResultException.Message).AppendLine("");
            }
            // The empty entry visually separates one step's output from the next.
            listbox_results.Items.Add("");



            listbox_results.Items.Add("-> Insert into VALX");
            result = dbConnector.ExecuteInsert("Insert into VALX (VAL10,VAL20,VAL30,VAL40) VALUES ('OleDb10','OleDb20','OleDb30','OleDb40')");
            if (result.Status == Result.STATUS.EXECUTE_OK)
            {
                listbox_results.Items.Add("Insert OK.");
            }
            else
	        {
                error_text.Append("Error on insert. ").Append(result.ResultException.Message).AppendLine("");
	        }
            
            
            // Re-reading the whole table shows the inserted row alongside any existing ones.
            result = dbConnector.ExecuteSelect("Select * from VALX");
            if (result.Status == Result.STATUS.EXECUTE_OK)
            {
                DataTable dt = result.ResultDataSet.Tables[0];
                for (int i = 0; i < dt.Rows.Count;i++)
                {
                    string text = "\t" + dt.Rows[i][0] + "," + dt.Rows[i][1] + "," + dt.Rows[i][2] + "," + dt.Rows[i][3];
                    listbox_results.Items.Add(text);
                }
            }
            else
            {
                error_text.Append("Error on select after insert. ").Append(result.ResultException.Message).AppendLine("");
            }
            listbox_results.Items.Add("");



            listbox_results.Items.Add("-> Update VALX");
            // After this, the inserted row should appear as OleDb10,OleDb20,OleDb30,OleDb40_u in
            // the next listing.
            result = dbConnector.ExecuteUpdate("Update VALX set VAL40='OleDb40_u' where VAL10='OleDb10'");
            if (result.Status == Result.STATUS.EXECUTE_OK)
            {
                listbox_results.Items.Add("Update OK.");
            }
            else
            {
                error_text.Append("Error on update. ").Append(result.ResultException.Message).AppendLine("");
            }

            result = dbConnector.ExecuteSelect("Select * from VALX");
            if (result.Status == Result.STATUS.EXECUTE_OK)
            {
                DataTable dt = result.ResultDataSet.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string text = "\t" + dt.Rows[i][0] + "," + dt.Rows[i][1] + "," + dt.Rows[i][2] + "," + dt.Rows[i][3];
                    listbox_results.Items.Add(text);
                }
            }
            else
            {
                error_text.Append("Error on select after update. ").Append(result.ResultException.Message).AppendLine("");
            }
            listbox_results.Items.Add("");

            listbox_results.Items.Add("-> Delete from VALX");
            // The delete removes every row whose VAL10 is 'OleDb10', including any left by earlier
            // runs, not just the one inserted above.
            result = dbConnector.ExecuteDelete("Delete from VALX where VAL10='OleDb10'");
            if (result.Status == Result.STATUS.EXECUTE_OK)
            {
                listbox_results.Items.Add("Delete OK.");
            }
            else
            {
                error_text.Append("Error on delete. ").Append(result.ResultException.Message).AppendLine("");
            }

            result = dbConnector.ExecuteSelect("Select * from VALX");
            if (result.Status == Result.STATUS.EXECUTE_OK)
            {
                DataTable dt = result.ResultDataSet.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string text = "\t" + dt.Rows[i][0] + "," + dt.Rows[i][1] + "," + dt.Rows[i][2] + "," + dt.Rows[i][3];
                    listbox_results.Items.Add(text);
                }
            }
            else
            {
                error_text.Append("error on select after delete. ").Append(result.ResultException.Message).AppendLine("");
            }




            // The box appears only when at least one step failed, and it lists every failure in
            // the order they happened.
            if (!string.IsNullOrEmpty(error_text.ToString()))
            {
                MessageBox.Show(error_text.ToString());
            }
        }


        private void btn_exit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

    }
}
