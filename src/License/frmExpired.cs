/*
 * Modal notice about the trial: it reports that the trial has ended or, after SetRemainString, how
 * long it has left. The caller decides from DialogResult whether to go on. Registering through
 * frmLicense also closes this notice with OK. The purchase button opens PurchaseURL.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace MelleVio.License
{
    /// <summary>
    /// お試し期間の終了（またはお試し期間中）を知らせる画面
    /// </summary>
    public class frmExpired : Form
    {
        private Label LblMessage;
        private Button BtnClose;

        public frmExpired()
        {
            Common.SetupDialog(this, VersionStrings.PRODUCT_PRODUCT_TITLE, 420, 130);

            LblMessage = new Label { Location = new Point(12, 12), Size = new Size(396, 60),
                Text = "お試し期間が終了しました。\n引き続きお使いいただくには、ライセンスを登録してください。" };
            Button btnLicense = new Button { Text = "ライセンス登録", Location = new Point(12, 90), Size = new Size(120, 28) };
            Button btnPurchase = new Button { Text = "購入サイトへ", Location = new Point(150, 90), Size = new Size(120, 28) };
            // 期限切れではCancel（MainWindowは終了する）、お試し期間中はOK
            BtnClose = new Button { Text = "閉じる", Location = new Point(288, 90), Size = new Size(120, 28), DialogResult = DialogResult.Cancel };

            btnLicense.Click += BtnLicense_Click;
            // The purchase button is disabled when no purchase URL is configured.
            btnPurchase.Enabled = Settings.PerMachine.PurchaseURL != "";
            btnPurchase.Click += (s, e) => Process.Start(Settings.PerMachine.PurchaseURL);
            // Esc acts like the close button and returns whatever DialogResult that button holds
            // at the time.
            CancelButton = BtnClose;
            Controls.AddRange(new Control[] { LblMessage, btnLicense, btnPurchase, BtnClose });
        }

        /// <summary>
        /// お試し期間中の表示にする（remainは残り日数の文字列）
        /// </summary>
        public void SetRemainString(string remain)
        {
            LblMessage.Text = string.Format("お試し版をご利用中です。お試し期間は{0}です。\n引き続きお使いいただくには、ライセンスを登録してください。", remain);
            // Call this before ShowDialog so that both the close button and Esc return OK instead
            // of Cancel.
            BtnClose.DialogResult = DialogResult.OK;
        }

        private void BtnLicense_Click(object sender, EventArgs e)
        {
            using (frmLicense dlg = new frmLicense())
            {
                // 登録できたらこの画面もOKで閉じる
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    DialogResult = DialogResult.OK;
            }
        }
    }
}
