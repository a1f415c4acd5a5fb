/*
 * Window that only shows its XAML-defined content and has no code beyond loading it.
 */
using System.Windows;

namespace MelleVio
{
    /// <summary>
    /// 動画編集ソフト未インストールの案内
    /// </summary>
    public partial class DlgCaptMovieInfo : Window
    {
        public DlgCaptMovieInfo()
        {
            InitializeComponent();
        }
    }
}
