/*
 * Music list page. ContentManager fills PnlContent with thumbnails, and no click handlers are
 * attached.
 */
using System.Windows.Controls;
using MelleVio.Classes;

namespace MelleVio
{
    /// <summary>
    /// 音楽の一覧ページ
    /// </summary>
    public partial class PageSound : Page
    {
        public PageSound()
        {
            InitializeComponent();
            ContentManager.Content.ShowThumbnails(PnlContent);
        }
    }
}
