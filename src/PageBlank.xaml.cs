/*
 * Empty page with no behaviour beyond loading its XAML.
 */
using System.Windows.Controls;

namespace MelleVio
{
    /// <summary>
    /// 空のページ
    /// </summary>
    public partial class PageBlank : Page
    {
        public PageBlank()
        {
            InitializeComponent();
        }
    }
}
