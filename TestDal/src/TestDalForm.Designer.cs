namespace TestDal
{
    partial class TestDalForm
    {
        /// <summary>
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.listbox_results = new System.Windows.Forms.ListBox();
            this.btn_test = new System.Windows.Forms.Button();
            this.btn_exit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listbox_results
            // 
            this.listbox_results.FormattingEnabled = true;
            this.listbox_results.Location = new System.Drawing.Point(12, 12);
            this.listbox_results.Name = "listbox_results";
            this.listbox_results.Size = new System.Drawing.Size(344, 251);
            this.listbox_results.TabIndex = 0;
            // 
            // btn_test
            // 
            this.btn_test.Location = new System.Drawing.Point(362, 12);
            this.btn_test.Name = "btn_test";
            this.btn_test.Size = new System.Drawing.Size(75, 23);
            this.btn_test.TabIndex = 1;
            this.btn_test.Text = "Test";
            this.btn_test.UseVisualStyleBackColor = true;
            this.btn_test.Click += new System.EventHandler(this.btn_test_Click);
            // 
            // btn_exit
            // 
            this.btn_exit.Location = new System.Drawing.Point(362, 240);
            this.btn_exit.Name = "btn_exit";
            this.btn_exit.Size = new System.Drawing.Size(75, 23);
            this.btn_exit.TabIndex = 2;
            this.btn_exit.Text = "Exit";
            this.btn_exit.UseVisualStyleBackColor = true;
            this.btn_exit.Click += new System.EventHandler(this.btn_exit_Click);
            // 
            // TestDalForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(449, 271);
            this.Controls.Add(this.btn_exit);
            this.Controls.Add(this.btn_test);
            this.Controls.Add(this.listbox_results);
            this.Name = "TestDalForm";
            this.Text = "Test Dal";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox listbox_results;
        private System.Windows.Forms.Button btn_test;
        private System.Windows.Forms.Button btn_exit;
    }
}
