/*
 * Presents the TPS-events settings as an ITpsEventsConfig and sends every read and write through
 * the generic Proxy base, which is built around an existing ITpsEventsConfig. No fields are
 * declared here, so whatever is stored or forwarded lives in the base. Getters pass GetValue a
 * lambda that names the property, and setters pass SetValue the new value. The settings form three
 * groups, Stels, Gelios and Wialon, plus two role-id lists.
 */
using DRADELIN.Base.Common.Utils.Generic;
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.Modules.Configs.TpsEvents
{
    internal class TpsEventsConfigProxy : Proxy<ITpsEventsConfig>, ITpsEventsConfig
    {
        /// <summary>
        /// The wrapped origin goes to the base constructor unchanged, and this class keeps no
        /// reference of its own.
        /// </summary>
        public TpsEventsConfigProxy(ITpsEventsConfig origin) : base(origin) { }

        public bool StelsEnabled
        {
            // The lambda points back at this same property, so it identifies the property rather
            // than supplying a value, and calling it here would re-enter this getter; every getter
            // below follows this pattern.
            get { return GetValue(() => StelsEnabled); }
            // Only the value is passed and nothing names the property, so new properties repeat
            // both accessors in this same shape.
            set { SetValue(value); }
        }

        public string StelsLogin
        {
            get { return GetValue(() => StelsLogin); }
            set { SetValue(value); }
        }

        public string StelsPassword
        {
            get { return GetValue(() => StelsPassword); }
            set { SetValue(value); }
        }

        public string StelsUrl
        {
            get { return GetValue(() => StelsUrl); }
            set { SetValue(value); }
        }

        public string StelsControlPassword
        {
            get { return GetValue(() => StelsControlPassword); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The delay is nullable, so null is a separate value from TimeSpan.Zero and passes through
        /// this class as given.
        /// </summary>
        public TimeSpan? StelsLoadingTaskDelay
        {
            get { return GetValue(() => StelsLoadingTaskDelay); }
            set { SetValue(value); }
        }

        public DateTime? StelsLastLoadingTime
        {
            get { return GetValue(() => StelsLastLoadingTime); }
            set { SetValue(value); }
        }

        public bool GeliosEnabled
        {
            get { return GetValue(() => GeliosEnabled); }
            set { SetValue(value); }
        }

        public string GeliosLogin
        {
            get { return GetValue(() => GeliosLogin); }
            set { SetValue(value); }
        }

        public string GeliosPassword
        {
            get { return GetValue(() => GeliosPassword); }
            set { SetValue(value); }
        }

        public string GeliosUrl
        {
            get { return GetValue(() => GeliosUrl); }
            set { SetValue(value); }
        }

        public TimeSpan? GeliosLoadingTaskDelay
        {
            get { return GetValue(() => GeliosLoadingTaskDelay); }
            set { SetValue(value); }
        }

        public DateTime? GeliosLastLoadingTime
        {
            get { return GetValue(() => GeliosLastLoadingTime); }
            set { SetValue(value); }
        }

        public bool WialonEnabled
        {
            get { return GetValue(() => WialonEnabled); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Wialon carries a token where Stels and Gelios carry a login and password.
        /// </summary>
        public string WialonToken
        {
            get { return GetValue(() => WialonToken); }
            set { SetValue(value); }
        }

        public string WialonUrl
        {
            get { return GetValue(() => WialonUrl); }
            set { SetValue(value); }
        }

        public TimeSpan? WialonLoadingTaskDelay
        {
            get { return GetValue(() => WialonLoadingTaskDelay); }
            set { SetValue(value); }
        }

        public DateTime? WialonLastLoadingTime
        {
            get { return GetValue(() => WialonLastLoadingTime); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The given sequence reference goes to SetValue as it is; this class neither enumerates
        /// nor copies it.
        /// </summary>
        public IEnumerable<string> ErrorProcessorRoleIds
        {
            get { return GetValue(() => ErrorProcessorRoleIds); }
            set { SetValue(value); }
        }
        public IEnumerable<string> ProcessorRoleIds
        {
            get { return GetValue(() => ProcessorRoleIds); }
            set { SetValue(value); }
        }
    }
}
