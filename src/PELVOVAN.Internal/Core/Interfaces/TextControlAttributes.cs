/*
 * Mutable set of attributes for one text control used with speech recognition. It covers an id,
 * window name, spoken alternative names, edit mode, beginning letter case, an active flag, two
 * host-defined anchor values and an image replacement string. Every property is a plain field
 * wrapper with no validation, so a new instance holds only type defaults until a caller assigns
 * values.
 */
using System;
using System.Collections.Generic;

namespace PELVOVAN.Internal.Core.Interfaces
{
    internal class TextControlAttributes
    {
        /// <summary>
        /// Nothing in this class generates an id, so it stays at the Guid type default until a
        /// caller assigns one.
        /// </summary>
        private Guid _id;
        private string _name;
        /// <summary>
        /// The setter stores the list reference it is given, so whoever supplied the list can still
        /// change the alternatives seen here; the list is null until assigned.
        /// </summary>
        private IList<string> _nameSpokenAlternatives;
        private EditModes _editMode;
        private LetterCase _beginningCase;
        private bool _active;
        /// <summary>
        /// Typed as object, so any host value is accepted, and the reader must know the host's
        /// actual type to cast it.
        /// </summary>
        private object _anchorPlaceholder;
        private string _anchorFieldType;
        private string _imageReplacementString;

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>ウィンドウ名。</summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>音声認識言語にアサートさせるための追加語。</summary>
        public IList<string> NameSpokenAlternatives
        {
            get { return _nameSpokenAlternatives; }
            set { _nameSpokenAlternatives = value; }
        }

        /// <summary>編集静的属性。</summary>
        public EditModes EditMode
        {
            get { return _editMode; }
            set { _editMode = value; }
        }

        /// <summary>デフォルトのケース修正に適用される初期ケース属性。</summary>
        public LetterCase BeginningCase
        {
            get { return _beginningCase; }
            set { _beginningCase = value; }
        }

        /// <summary>音声認識が反応を念頭に置いた動作の指標。</summary>
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        /// <summary>ホストアプリにより定義される属性。</summary>
        public object AnchorPlaceholder
        {
            get { return _anchorPlaceholder; }
            set { _anchorPlaceholder = value; }
        }

        /// <summary>ホストアプリにより定義される属性。</summary>
        public string AnchorFieldType
        {
            get { return _anchorFieldType; }
            set { _anchorFieldType = value; }
        }

        /// <summary>Image置き換え文字列。</summary>
        public string ImageReplacementString
        {
            get { return _imageReplacementString; }
            set { _imageReplacementString = value; }
        }
    }
}
