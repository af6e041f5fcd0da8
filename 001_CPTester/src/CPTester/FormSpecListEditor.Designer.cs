namespace CPTester {
    
    
    public partial class FormSpecListEditor {
        
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing) {
            if ((disposing && (components != null))) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region Windows Form 디자이너에서 생성한 코드
        
        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다.
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent() {
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.buttonAddSpec = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.labelScheme = new System.Windows.Forms.Label();
            this.cbScheme = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(12, 63);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(508, 251);
            this.listBox1.TabIndex = 0;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // buttonAddSpec
            // 
            this.buttonAddSpec.Location = new System.Drawing.Point(12, 337);
            this.buttonAddSpec.Name = "buttonAddSpec";
            this.buttonAddSpec.Size = new System.Drawing.Size(150, 34);
            this.buttonAddSpec.TabIndex = 1;
            this.buttonAddSpec.Text = "Link to Specification PDF";
            this.buttonAddSpec.UseVisualStyleBackColor = true;
            this.buttonAddSpec.Click += new System.EventHandler(this.buttonAddSpec_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(387, 337);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(133, 33);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // labelScheme
            // 
            this.labelScheme.AutoSize = true;
            this.labelScheme.Location = new System.Drawing.Point(18, 26);
            this.labelScheme.Name = "labelScheme";
            this.labelScheme.Size = new System.Drawing.Size(52, 13);
            this.labelScheme.TabIndex = 3;
            this.labelScheme.Text = "Scheme: ";
            // 
            // cbScheme
            // 
            this.cbScheme.FormattingEnabled = true;
            this.cbScheme.Location = new System.Drawing.Point(80, 23);
            this.cbScheme.Name = "cbScheme";
            this.cbScheme.Size = new System.Drawing.Size(440, 21);
            this.cbScheme.TabIndex = 4;
            this.cbScheme.SelectedIndexChanged += new System.EventHandler(this.cbScheme_SelectedIndexChanged);
            // 
            // FormSpecListEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(548, 382);
            this.Controls.Add(this.cbScheme);
            this.Controls.Add(this.labelScheme);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonAddSpec);
            this.Controls.Add(this.listBox1);
            this.Name = "FormSpecListEditor";
            this.Text = "List of Supported Specifications";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
        #endregion
    }
}
