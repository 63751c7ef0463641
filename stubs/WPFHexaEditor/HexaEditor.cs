// 替身：代替 WPFHexaEditor 包的 HexaEditor 控件，只含 BririFen 窗口调用到的成员。
// 顶上一行列标题，下面每行显示 16 个字节：左边是偏移，右边是十六进制；不是只读时可以在视图中修改并保存回文件。
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFHexaEditor.Control
{
    public class HexaEditor : DockPanel
    {
        private const int BytesPerLine = 16;
        private readonly TextBlock mHeader = new TextBlock();
        private readonly TextBox mView = new TextBox();
        private byte[] mData = new byte[0];
        private string mFileName;

        public HexaEditor()
        {
            mHeader.FontFamily = mView.FontFamily = new FontFamily("Consolas");
            mHeader.Text = "Offset    " + string.Join(" ", Enumerable.Range(0, BytesPerLine).Select(i => i.ToString("X2")));
            mView.AcceptsReturn = true;
            mView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            SetDock(mHeader, Dock.Top);
            Children.Add(mHeader);
            Children.Add(mView);
        }

        public string FileName
        {
            get { return mFileName; }
            set
            {
                mFileName = value;
                mData = File.ReadAllBytes(value);
                RefreshView(false, true);
            }
        }

        public Visibility HeaderVisibility
        {
            get { return mHeader.Visibility; }
            set { mHeader.Visibility = value; }
        }

        public bool ReadOnlyMode
        {
            get { return mView.IsReadOnly; }
            set { mView.IsReadOnly = value; }
        }

        /// <summary>放弃视图中未保存的修改</summary>
        public void ClearAllChange()
        {
            RefreshView(false, true);
        }

        /// <summary>把视图中显示的字节写回文件：每行第一列是偏移，其后是十六进制字节</summary>
        public void SubmitChanges()
        {
            if (mFileName == null) return;
            mData = mView.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .SelectMany(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1))
                .Select(hex => byte.Parse(hex, NumberStyles.HexNumber)).ToArray();
            File.WriteAllBytes(mFileName, mData);
        }

        /// <summary>关闭文件：清空视图</summary>
        public void CloseProvider()
        {
            mFileName = null;
            mData = new byte[0];
            RefreshView(false, true);
        }

        public void RefreshView(bool ControlResize, bool RefreshData)
        {
            if (!RefreshData) return;
            StringBuilder text = new StringBuilder();
            for (int offset = 0; offset < mData.Length; offset += BytesPerLine)
            {
                text.Append(offset.ToString("X8")).Append("  ");
                text.AppendLine(BitConverter.ToString(mData, offset, Math.Min(BytesPerLine, mData.Length - offset)).Replace('-', ' '));
            }
            mView.Text = text.ToString();
        }
    }
}
