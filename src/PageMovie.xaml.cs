/*
 * Movie list page. ContentManager fills PnlContent with thumbnails, and no click handlers are
 * attached.
 */
using System.Windows.Controls;
using MelleVio.Classes;

namespace MelleVio
{
    /// <summary>
    /// 動画の一覧ページ
    /// </summary>
    public partial class PageMovie : Page
    {
        public PageMovie()
        {
            InitializeComponent();
            ContentManager.Content.ShowThumbnails(PnlContent);
        }
    }
}
