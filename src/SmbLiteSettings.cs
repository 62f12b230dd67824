/*
 * Settings record for one module: a title switch, a wrapper resize duration and one visibility
 * switch each for five social networks. Each value sits in a private field behind a plain
 * read-write property. The public parameterless constructor sets the defaults, so a serializer
 * that builds the object and then assigns properties keeps any default whose property is absent
 * from the input.
 */
using System;
using System.Xml.Serialization;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// The Serializable attribute lets runtime serialization copy the private fields directly, so
    /// renaming a field changes the stored form.
    /// </summary>
    [Serializable]
    public class SmbLiteSettings
    {
        private int _ModuleID;

        private bool _ShowTitle;

        private WrapperResizeDurationValues _WrapperResizeDuration;

        /// <summary>
        /// Property names such as ShowFacbook and ShowPinterst are used as they stand, since any
        /// serialized copy refers to them by these names.
        /// </summary>
        private bool _ShowFacbook;

        private bool _ShowTwitter;

        private bool _ShowGooglePlus;

        private bool _ShowPinterst;

        private bool _ShowLinkedin;

        public int ModuleID
        {
            get
            {
                return _ModuleID;
            }
            set
            {
                _ModuleID = value;
            }
        }

        public bool ShowTitle
        {
            get
            {
                return _ShowTitle;
            }
            set
            {
                _ShowTitle = value;
            }
        }

        public WrapperResizeDurationValues WrapperResizeDuration
        {
            get
            {
                return _WrapperResizeDuration;
            }
            set
            {
                _WrapperResizeDuration = value;
            }
        }

        public bool ShowFacbook
        {
            get
            {
                return _ShowFacbook;
            }
            set
            {
                _ShowFacbook = value;
            }
        }

        public bool ShowTwitter
        {
            get
            {
                return _ShowTwitter;
            }
            set
            {
                _ShowTwitter = value;
            }
        }

        public bool ShowGooglePlus
        {
            get
            {
                return _ShowGooglePlus;
            }
            set
            {
                _ShowGooglePlus = value;
            }
        }

        public bool ShowPinterst
        {
            get
            {
                return _ShowPinterst;
            }
            set
            {
                _ShowPinterst = value;
            }
        }

        public bool ShowLinkedin
        {
            get
            {
                return _ShowLinkedin;
            }
            set
            {
                _ShowLinkedin = value;
            }
        }

        /// <summary>
        /// Every display switch defaults to true and the resize duration to Fast. ModuleID keeps
        /// its default of 0 until a caller sets it.
        /// </summary>
        public SmbLiteSettings()
        {
            _ShowTitle = true;
            _WrapperResizeDuration = WrapperResizeDurationValues.Fast;
            _ShowFacbook = true;
            _ShowTwitter = true;
            _ShowGooglePlus = true;
            _ShowPinterst = true;
            _ShowLinkedin = true;
        }
    }
}
