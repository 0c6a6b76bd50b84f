namespace zalravex
{
    partial class NotifyIconWrapper
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyIconWrapper));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.start = new System.Windows.Forms.ToolStripMenuItem();
            this.stop = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.update = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.setting = new System.Windows.Forms.ToolStripMenuItem();
            this.version = new System.Windows.Forms.ToolStripMenuItem();
            this.agentsetting = new System.Windows.Forms.ToolStripMenuItem();
            this.updatersetting = new System.Windows.Forms.ToolStripMenuItem();
            this.agentupdate = new System.Windows.Forms.ToolStripMenuItem();
            this.updaterupdate = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Qanat Universe Agent";
            this.notifyIcon.Visible = true;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.start,
            this.stop,
            this.toolStripSeparator1,
            this.update,
            this.toolStripSeparator2,
            this.setting,
            this.version});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(163, 184);
            // 
            // start
            // 
            this.start.Name = "start";
            this.start.Size = new System.Drawing.Size(162, 24);
            this.start.Text = "起動";
            // 
            // stop
            // 
            this.stop.Name = "stop";
            this.stop.Size = new System.Drawing.Size(162, 24);
            this.stop.Text = "停止";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(159, 6);
            // 
            // update
            // 
            this.update.Name = "update";
            this.update.Size = new System.Drawing.Size(162, 24);
            this.update.Text = "アップデート";
            this.update.DropDownItems.Add(this.agentupdate);
            this.update.DropDownItems.Add(this.updaterupdate);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(159, 6);
            // 
            // setting
            // 
            this.setting.Name = "setting";
            this.setting.Size = new System.Drawing.Size(162, 24);
            this.setting.Text = "設定";
            this.setting.DropDownItems.Add(this.agentsetting);
            this.setting.DropDownItems.Add(this.updatersetting);
            // 
            // version
            // 
            this.version.Name = "version";
            this.version.Size = new System.Drawing.Size(162, 24);
            this.version.Text = "バージョン情報";
            // 
            // agentsetting
            // 
            this.agentsetting.Name = "agentsetting";
            this.agentsetting.Size = new System.Drawing.Size(162, 24);
            this.agentsetting.Text = "エージェント";
            // 
            // updatersetting
            // 
            this.updatersetting.Name = "updatersetting";
            this.updatersetting.Size = new System.Drawing.Size(162, 24);
            this.updatersetting.Text = "アップデーター";
            // 
            // agentupdate
            // 
            this.agentupdate.Name = "agentupdate";
            this.agentupdate.Size = new System.Drawing.Size(162, 24);
            this.agentupdate.Text = "エージェント";
            // 
            // updaterupdate
            // 
            this.updaterupdate.Name = "updaterupdate";
            this.updaterupdate.Size = new System.Drawing.Size(162, 24);
            this.updaterupdate.Text = "アップデーター";
            this.contextMenuStrip.ResumeLayout(false);

        }

        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem start;
        private System.Windows.Forms.ToolStripMenuItem stop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem update;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem setting;
        private System.Windows.Forms.ToolStripMenuItem version;
        private System.Windows.Forms.ToolStripMenuItem agentsetting;
        private System.Windows.Forms.ToolStripMenuItem updatersetting;
        private System.Windows.Forms.ToolStripMenuItem agentupdate;
        private System.Windows.Forms.ToolStripMenuItem updaterupdate;
    }
}
