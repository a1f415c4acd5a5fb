using System.Drawing;
using System.Windows.Forms;

namespace MelleVio
{
    /// <summary>
    /// バージョン情報画面
    /// </summary>
    public class PrVersionForm : Form
    {
        public PrVersionForm()
        {
            License.Common.SetupDialog(this, "バージョン情報", 420, 150);

            Button btnOK = new Button { Text = "OK", Location = new Point(312, 112), Size = new Size(96, 28), DialogResult = DialogResult.OK };
            AcceptButton = btnOK;
            // One button serves as both accept and cancel button, so Enter and Esc both close the
            // dialog with OK.
            CancelButton = btnOK;
            Controls.AddRange(new Control[] {
                new Label { Text = VersionStrings.PRODUCT_PRODUCT_TITLE, Location = new Point(12, 12), AutoSize = true, Font = new Font(Font, FontStyle.Bold) },
                new Label { Text = "バージョン " + License.UpdateChecker.CurrentVersion, Location = new Point(12, 36), AutoSize = true },
                new Label { Text = VersionStrings.PRODUCT_LegalCopyright, Location = new Point(12, 60), AutoSize = true },
                new Label { Text = "登録ユーザー: " + License.Settings.PerMachine.UserName, Location = new Point(12, 84), AutoSize = true },
                btnOK });
        }
    }
}
