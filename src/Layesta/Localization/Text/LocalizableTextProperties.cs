/*
 * One language's text of a LytLocalizableText, with an optional font (null uses the language's
 * default font).
 */
using System;
using UnityEngine;

namespace Layesta.Localization.Text
{
    [Serializable]
    public class LocalizableTextProperties
    {
        public LanguageCode Language;
        [Multiline]
        public string Text;
        public Font Font;
    }
}
