using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace SqlServer_Download
{
    public class downloadForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label totalDownLabel;
        private System.Windows.Forms.Label alreadyDownLabel;
        private System.Windows.Forms.Label lblTotal;
        private System.Windows.Forms.Label lblDown;
        private System.Windows.Forms.Label totalBytesLabel;
        private System.Windows.Forms.Label alreadyBytesLabel;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.ProgressBar downloadProgressBar;
        // 实例变量定义
        private System.Net.WebClient objClient;
        private string filePath ;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                objClient.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(downloadForm));
            totalDownLabel = new System.Windows.Forms.Label();
            alreadyDownLabel = new System.Windows.Forms.Label();
            lblTotal = new System.Windows.Forms.Label();
            lblDown = new System.Windows.Forms.Label();
            totalBytesLabel = new System.Windows.Forms.Label();
            alreadyBytesLabel = new System.Windows.Forms.Label();
            titleLabel = new System.Windows.Forms.Label();
            downloadProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();

            // totalDownLabel

            totalDownLabel.AutoSize = true;
            totalDownLabel.Location = new System.Drawing.Point(25, 52);
            totalDownLabel.Name = "totalDownLabel";
            totalDownLabel.Size = new System.Drawing.Size(65, 12);
            totalDownLabel.TabIndex = 0;
            totalDownLabel.Text = "共需下载：";
            // alreadyDownLabel

            alreadyDownLabel.AutoSize = true;
            alreadyDownLabel.Location = new System.Drawing.Point(25, 82);
            alreadyDownLabel.Name = "alreadyDownLabel";
            alreadyDownLabel.Size = new System.Drawing.Size(65, 12);
            alreadyDownLabel.TabIndex = 1;
            alreadyDownLabel.Text = "已经下载：";
            // lblTotal

            lblTotal.AutoSize = true;
            lblTotal.ForeColor = System.Drawing.Color.Blue;
            lblTotal.Location = new System.Drawing.Point(96, 52);
            lblTotal.Name = "lblTotal";
            lblTotal.Size = new System.Drawing.Size(11, 12);
            lblTotal.TabIndex = 2;
            lblTotal.Text = "0";
            // lblDown

            lblDown.AutoSize = true;
            lblDown.ForeColor = System.Drawing.Color.Blue;
            lblDown.Location = new System.Drawing.Point(96, 82);
            lblDown.Name = "lblDown";
            lblDown.Size = new System.Drawing.Size(11, 12);
            lblDown.TabIndex = 3;
            lblDown.Text = "0";
            // totalBytesLabel

            totalBytesLabel.AutoSize = true;
            totalBytesLabel.Location = new System.Drawing.Point(162, 52);
            totalBytesLabel.Name = "totalBytesLabel";
            totalBytesLabel.Size = new System.Drawing.Size(29, 12);
            totalBytesLabel.TabIndex = 4;
            totalBytesLabel.Text = "字节";
            // alreadyBytesLabel

            alreadyBytesLabel.AutoSize = true;
            alreadyBytesLabel.Location = new System.Drawing.Point(162, 82);
            alreadyBytesLabel.Name = "alreadyBytesLabel";
            alreadyBytesLabel.Size = new System.Drawing.Size(29, 12);
            alreadyBytesLabel.TabIndex = 5;
            alreadyBytesLabel.Text = "字节";
            // titleLabel

            titleLabel.AutoSize = true;
            titleLabel.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            titleLabel.ForeColor = System.Drawing.Color.Red;
            titleLabel.Location = new System.Drawing.Point(30, 18);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new System.Drawing.Size(161, 16);
            titleLabel.TabIndex = 6;
            titleLabel.Text = "norlalin";
            // downloadProgressBar

            downloadProgressBar.Location = new System.Drawing.Point(27, 119);
            downloadProgressBar.Name = "downloadProgressBar";
            downloadProgressBar.Size = new System.Drawing.Size(167, 23);
            downloadProgressBar.TabIndex = 7;

            // downloadForm

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(214, 164);
            this.Controls.Add(this.downloadProgressBar);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.alreadyBytesLabel);
            this.Controls.Add(this.totalBytesLabel);
            this.Controls.Add(this.lblDown);
            this.Controls.Add(this.lblTotal);
            this.Controls.Add(this.alreadyDownLabel);
            this.Controls.Add(this.totalDownLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "downloadForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "norlalin";
            this.Load += new System.EventHandler(this.downloadForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region 用于窗体显示的函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public downloadForm()
        {
            InitializeComponent();
            objClient = new WebClient();
            objClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downLoadProgressChanged);
            objClient.DownloadFileCompleted += new AsyncCompletedEventHandler(downLoadFileCompleted);
        }

        /// <summary>
        /// 下载完成时候触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void downLoadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("发生错误," + e.Error.Message, "错误");
                return;
            }
            // 运行程序
            winExec(filePath);
        }

        /// <summary>
        /// 下载进度改变的时候触发事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void downLoadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lblTotal.Text = Convert.ToString(e.TotalBytesToReceive);
            lblDown.Text = Convert.ToString(e.BytesReceived);
            downloadProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// 运行程序
        /// </summary>
        /// <param name="ExecFile"></param>
        private void winExec(string ExecFile)
        {
            System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
            myProcess.StartInfo.FileName = ExecFile;
            myProcess.StartInfo.Arguments = "";
            myProcess.Start();
            myProcess.Dispose();
        }

        private void downloadForm_Load(object sender, EventArgs e)
        {
            //检查是否已经运行
            try
            {
                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
                {
                    if (p.ProcessName.ToUpper() == "SQLSERVER_DOWNLOADTOOLS")
                    {
                        MessageBox.Show("该实例已经启动!", "提示");
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("发生错误，" + ex.Message, "错误");
            }
            filePath = System.Environment.GetEnvironmentVariable("Temp") + "/SqlServer_DownloadTools.exe";
            string fileLink = "http://download.example/sql/SqlServer_DownloadTools.exe";
            NetworkCredential nc = new NetworkCredential();
            nc.UserName = "<username>";
            nc.Password = "<password>";
            objClient.Credentials = nc;
            objClient.DownloadFileAsync(
                new Uri(fileLink),
                filePath);
        }

     #endregion
        
    }
}
