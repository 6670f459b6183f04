// Stand-in for the host's localization (Thorlabs.Device.Shared), which no registry serves. The
// host's string tables are not part of this project: the text of a key is its name.
using System;
using System.Collections.Generic;
using System.Windows.Markup;

namespace Thorlabs.Device.Shared.Localization
{
    public interface ILocalizationService
    {
        void SetLanguage(string language);
    }

    public abstract class LocalizationServiceTemplate<TKey> : ILocalizationService
    {
        public string Language { get; private set; }

        public void SetLanguage(string language)
        {
            Language = language;
        }

        public string GetLocalizationString(TKey key)
        {
            return key.ToString();
        }

        public string GetLocalizationString<T>(T key)
        {
            return key.ToString();
        }
    }

    public abstract class LocalizationClassTemplate<TKey>
    {
        protected static ILocalizationService service;
    }

    /// <summary>
    /// XAML markup extension whose value is the service's text for Kind.
    /// </summary>
    public abstract class LocalizationExtensionTemplate<TKey> : MarkupExtension
    {
        private readonly LocalizationServiceTemplate<TKey> service;

        protected LocalizationExtensionTemplate(LocalizationServiceTemplate<TKey> service)
        {
            this.service = service;
        }

        public TKey Kind { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return service.GetLocalizationString(Kind);
        }
    }

    /// <summary>
    /// Records the language and passes it to every listener.
    /// </summary>
    public class LocalizationManager
    {
        private static readonly LocalizationManager instance = new LocalizationManager();
        private readonly List<ILocalizationService> listeners = new List<ILocalizationService>();

        public static LocalizationManager GetInstance()
        {
            return instance;
        }

        public string CurrentLanguage { get; private set; }

        public void AddListener(ILocalizationService listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        public void SetLanguage(string language)
        {
            CurrentLanguage = language;
            lock (listeners)
            {
                foreach (var listener in listeners)
                {
                    listener.SetLanguage(language);
                }
            }
        }
    }
}
