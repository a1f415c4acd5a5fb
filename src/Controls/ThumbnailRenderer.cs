/*
 * A grid cell that shows one content item's thumbnail with a drop shadow. Its size comes from the
 * manager's ThumbnailSize, and its opacity from the item's SelectStyle. Sound items also get a
 * text with the file name and update time. Assigning Thumbnail sets the image source and adds a
 * checkbox bound to the item's Selected flag. A mouse press toggles that flag while the manager is
 * in select mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using CSCommon;
using MelleVio.DataItem;
using MelleVio.Classes;
using System.Windows.Input;

namespace MelleVio.Controls
{
    /// <summary>
    /// サムネイル画像表示用グリッド
    /// </summary>
    public class ThumbnailRenderer : Grid
    {
        #region メンバ変数

        ContentManager _ContentManager = null;

        ContentItem _Item = null;

        Image _Image;

        #endregion

        #region コンストラクタ

        public ThumbnailRenderer(ContentManager manager, ContentItem item)
        {
            _ContentManager = manager;
            _Item = item;

            //iconイメージを配置
            _Image = new Image();
            // With the item as DataContext, bindings without a Source, such as SelectStyle,
            // resolve against the item.
            _Image.DataContext = item;

            _Image.SetBinding(Image.OpacityProperty, new Binding("SelectStyle"));

            Binding b = new Binding("ThumbnailSize");
            // An explicit Source overrides the DataContext, so width and height follow the
            // manager's ThumbnailSize.
            b.Source = _ContentManager;
            _Image.SetBinding(Image.WidthProperty, b);
            _Image.SetBinding(Image.HeightProperty, b);

            _Image.Margin = new Thickness(10);
            _Image.Stretch = System.Windows.Media.Stretch.Uniform;

            //影つける
            var ef = new DropShadowEffect();
            ef.ShadowDepth = 10;
            _Image.Effect = ef;

            Children.Add(_Image);

            //もし音声なら情報も指定する
            if (item.ContentKind == ContentManager.ContentKind.Sound)
            {
                var si = item as SoundItem;
                var tb = new TextBlock();
                tb.Margin = new Thickness(10);
            
                // The update date falls back to DateTime.MinValue, and the text is three lines:
                // file name, date and time.
                var dt = item.UpdateDate.ToDateTimeDef(DateTime.MinValue);
                tb.Text = string.Format("{0}\r\n{1}", si.FileName, dt.ToString("yyyy/MM/dd\r\nHH:mm:ss"));

                Children.Add(tb);
            }

            //クリックイベント
            this.MouseDown += (sender, e) =>
            {
                //右クリックは無効
                if (e.RightButton == MouseButtonState.Pressed) { return; }
            
                //クリックされたらついかしたりひいたりUiをいじる
                if (_ContentManager.SelectMode)
                {
                    // Runs for any press except while the right button is down, and only in select
                    // mode. The checkbox binding then picks up the new value.
                    _Item.Selected = !_Item.Selected;
                }
            };
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// サムネイル取得または設定する
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage Thumbnail
        {
            get { return _Item.Thumbnail; }
            set
            {
                // Every set calls InitThumbnailImage, and every call of that adds another CheckBox
                // to Children.
                _Item.Thumbnail = value;
                //さらにさらにiconその２を配置
                InitThumbnailImage();
            }
        }

        /// <summary>
        /// 保持アイテム取得
        /// </summary>
        public ContentItem Item
        {
            get { return _Item; }
        }

        #endregion

        #region 内部関数

        public void InitThumbnailImage()
        {
            this._Image.Source = _Item.Thumbnail;

            //iconの右下にひもづくCheckboxを生成
            var cb = CreateCheckbox(_Item);
            this.Children.Add(cb);
        }

        /// <summary>
        /// Thumbnailの右下に配置するチェックBOX
        /// </summary>
        private CheckBox CreateCheckbox(ContentItem item)
        {
            CheckBox ret = new CheckBox();
            // FindResource throws if the chkContentSelecter style cannot be found from this
            // element.
            ret.Style = (Style)this.FindResource("chkContentSelecter");
            Binding b = new Binding("ThumbnailSize");
            b.ConverterParameter = item.Thumbnail;
            b.Converter = new WidthConverter();
            ret.SetBinding(CheckBox.WidthProperty, b);
            Binding b2 = new Binding("ThumbnailSize");
            b2.ConverterParameter = item.Thumbnail;
            b2.Converter = new HeightConverter();
            ret.SetBinding(CheckBox.HeightProperty, b2);
            ret.SetBinding(CheckBox.VisibilityProperty, new Binding("CheckBoxVisibility"));
            // With the manager as DataContext, ThumbnailSize and CheckBoxVisibility resolve on the
            // manager. Selected below uses the item as an explicit source.
            ret.DataContext = _ContentManager;

            Binding b3 = new Binding("Selected");
            b3.Source = item;
            // IsChecked binds two-way by default, so clicking the box writes back to the item's
            // Selected.
            ret.SetBinding(CheckBox.IsCheckedProperty, b3);

            return ret;
        }

        #endregion
    }
}
