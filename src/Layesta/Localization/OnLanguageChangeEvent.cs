/*
 * Raised by LytLocalizationManager with the new language whenever the language changes.
 */
using System;
using UnityEngine.Events;

namespace Layesta.Localization
{
    [Serializable]
    public class OnLanguageChangeEvent : UnityEvent<LanguageCode>
    {
    }
}
