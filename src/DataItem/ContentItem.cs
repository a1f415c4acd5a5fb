/*
 * Holds one content entry built from an XML element: its id and date text, a thumbnail, an
 * uploaded cache file name and a UI-bound selection flag. Setting Selected raises change
 * notifications for both Selected and SelectStyle, so a binding on SelectStyle refreshes with the
 * flag. When the cooperative target is available and this item is a movie, selecting it first
 * deselects every item in the current content list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Xml.Linq;
using CSCommon;
using MelleVio.Classes;

namespace MelleVio.DataItem
{
    public class ContentItem : INotifyPropertyChanged
    {

        //画像ファイルの更新用日付
        protected string _FileId;
        protected string _UpdateDate;
        protected BitmapImage _Thumbnail;
        protected object _ContentData;
        protected bool _Selected;
        protected ContentManager.ContentKind _ContentKind;

        protected string _CacheFile;

        public ContentItem(XElement content, ContentManager.ContentKind contentKind)
        {
            _ContentKind = contentKind;

            this._FileId = content.Element("id").TryGetValueDef("");
            this._UpdateDate = content.Element("date").TryGetValueDef("");
        }




        /// <summary>
        /// Starting with an empty delegate keeps the event non-null, so OnPropertyChanged can
        /// invoke it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        void OnPropertyChanged(string name)
        {
            // Any exception thrown by a handler is swallowed, so a failing subscriber cannot abort
            // the Selected setter midway.
            try { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
            catch { }
        }

        public ContentManager.ContentKind ContentKind
        {
            get
            {
                return _ContentKind;
            }
            set
            {
                // Changing the kind raises no notification and only affects later Selected
                // assignments.
                _ContentKind = value;
            }
        }

        public string FileId
        {
            get
            {
                return _FileId;
            }
        }

        public string UpdateDate
        {
            get
            {
                return _UpdateDate;
            }
        }

        /// <summary>
        /// サムネイル
        /// </summary>
        public BitmapImage Thumbnail
        {
            get
            {
                return _Thumbnail;
            }
            set
            {
                _Thumbnail = value;
            }
        }

        /// <summary>
        /// 選択状態
        /// </summary>
        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                //ムービーだった場合は、カレントのムービーの選択を解除する
                if (CooperativeManager.Target.Available)
                {
                    if (this._ContentKind == ContentManager.ContentKind.Movie)
                    {
                        if (value)
                        {
                            // Each item is set with false, which skips this branch, so the
                            // clearing does not recurse. If this item is in the list, it is
                            // cleared here and then set to true below, because the assignment
                            // comes after the loop.
                            ContentManager.Content.CurrentContent.ForEach(x =>
                            {
                                x.Selected = false;
                            });
                        }
                    }
                }
                _Selected = value;
                OnPropertyChanged("Selected");
                OnPropertyChanged("SelectStyle");
            }
        }

        /// <summary>
        /// 選択用のスタイル値
        /// </summary>
        public double SelectStyle
        {
            get
            {
                // Unselected items give 1.0 and selected ones give 0.5.
                if (!Selected)
                {
                    return 1.0;
                }
                else
                {
                    return 0.5;
                }
            }
        }

        /// <summary>
        /// アップロード済みのファイル名
        /// </summary>
        public string CacheFile { get { return _CacheFile; } set { _CacheFile = value; } }



    }
}
