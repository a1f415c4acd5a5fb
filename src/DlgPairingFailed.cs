/*
 * WinForms dialog built in code, with a message that shows the pass phrase and three buttons in a
 * row, each closing the form with its own DialogResult. Enter maps to retry and Esc maps to
 * cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MelleVio
{
    /// <summary>
    /// 合言葉に応答するデバイスが見つからなかったことを伝えるダイアログ。
    /// 再試行は Retry、手動接続の方法（ヘルプ）は OK、キャンセルは Cancel を返す
    /// </summary>
    public class DlgPairingFailed : Form
    {
        public DlgPairingFailed(string password)
        {
            License.Common.SetupDialog(this, "新規追加", 440, 120);

            Label lblMessage = new Label();
            lblMessage.Location = new Point(12, 12);
            lblMessage.Size = new Size(416, 60);
            lblMessage.Text = string.Format("合言葉「{0}」に応答するデバイスが見つかりませんでした。\n合言葉とスマートフォンのネットワークを確認してください。見つからない場合は手動で接続できます。", password);
            Controls.Add(lblMessage);

            // Each button is 104 wide and placed at x = 104, 212 and 320, which leaves 4 pixels
            // between neighbours on the row at y = 80.
            AcceptButton = AddButton("再試行", DialogResult.Retry, 104);
            AddButton("手動接続の方法", DialogResult.OK, 212);
            CancelButton = AddButton("キャンセル", DialogResult.Cancel, 320);
        }

        private Button AddButton(string text, DialogResult result, int left)
        {
            Button btn = new Button();
            btn.Text = text;
            // Setting a button's DialogResult closes a modally shown form with that value when the
            // button is clicked, so no click handlers are needed.
            btn.DialogResult = result;
            btn.Location = new Point(left, 80);
            btn.Size = new Size(104, 28);
            Controls.Add(btn);
            return btn;
        }
    }
}
