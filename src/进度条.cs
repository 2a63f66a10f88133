/*
 * A small fixed tool window, centred on its owner, holding one progress bar that other code
 * reaches through the public 进度 field.
 */
using System.Windows.Forms;

namespace Channal_List
{
    /// <summary>
    /// 历史数据下载进度窗口。
    /// </summary>
    public class 进度条 : Form
    {
        public ProgressBar 进度 = new ProgressBar();

        public 进度条()
        {
            Text = "下载历史数据";
            ClientSize = new System.Drawing.Size(300, 40);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            进度.SetBounds(10, 10, 280, 20);
            Controls.Add(进度);
        }
    }
}
