/*
 * Registration dialog that collects a user name and a registration number and checks the number
 * with the update server before keeping it. The user name field starts with the saved name, and
 * the number field starts empty. A rejected number or a failed check leaves the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelleVio.License
{
    /// <summary>
    /// ライセンス登録画面
    /// </summary>
    public class frmLicense : Form
    {
        private TextBox TxtUserName;
        private TextBox TxtRegistrationNo;

        public frmLicense()
        {
            Common.SetupDialog(this, "ライセンス登録", 360, 120);

            TxtUserName = new TextBox { Location = new Point(100, 12), Size = new Size(248, 23), Text = Settings.PerMachine.UserName };
            TxtRegistrationNo = new TextBox { Location = new Point(100, 44), Size = new Size(248, 23) };
            Button btnOK = new Button { Text = "登録", Location = new Point(148, 82), Size = new Size(96, 28) };
            Button btnCancel = new Button { Text = "キャンセル", Location = new Point(252, 82), Size = new Size(96, 28), DialogResult = DialogResult.Cancel };

            btnOK.Click += BtnOK_Click;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] {
                new Label { Text = "ユーザー名", Location = new Point(12, 15), AutoSize = true },
                new Label { Text = "登録番号", Location = new Point(12, 47), AutoSize = true },
                TxtUserName, TxtRegistrationNo, btnOK, btnCancel });
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            string userName = TxtUserName.Text.Trim();
            string registrationNo = TxtRegistrationNo.Text.Trim();
            // Both fields are trimmed first, so input made only of spaces counts as empty.
            if (userName == "" || registrationNo == "")
            {
                MessageBox.Show("ユーザー名と登録番号を入力してください。", Text);
                return;
            }

            // The number must be stored before the check, because UpdateCheck reads it from
            // Settings.PerMachine to build the request.
            Settings.PerMachine.RegistrationNo = registrationNo;

            // サーバが登録番号を認めなければ、登録番号を消してお試し版に戻す（ユーザー名は認めたときだけ保存する）
            UpdateChecker.UpdateResult result = UpdateChecker.UpdateCheck(true);
            // A network failure is treated like a rejected number; only Latest or NewVersion
            // accepts the registration. UpdateCheck(true) has already shown its own message, so a
            // failure shows two messages.
            if (result == UpdateChecker.UpdateResult.Invalid || result == UpdateChecker.UpdateResult.Error)
            {
                Settings.PerMachine.RegistrationNo = "";
                MessageBox.Show("ライセンス登録に失敗しました。", Text);
                return;
            }
            Settings.PerMachine.UserName = userName;
            // Closing with OK here is what lets frmExpired close itself with OK as well.
            DialogResult = DialogResult.OK;
        }
    }
}
