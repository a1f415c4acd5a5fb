/*
 * Content item for the Sound kind that also keeps the file name read from the entry's name
 * element.
 */
using System.Xml.Linq;
using CSCommon;
using MelleVio.Classes;

namespace MelleVio.DataItem
{
    /// <summary>
    /// 音楽コンテンツ
    /// </summary>
    public class SoundItem : ContentItem
    {
        private string _FileName;

        /// <summary>
        /// The kind is fixed to Sound, so callers pass only the XML element.
        /// </summary>
        public SoundItem(XElement content) : base(content, ContentManager.ContentKind.Sound)
        {
            _FileName = content.Element("name").TryGetValueDef("");
        }

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
        }
    }
}
