using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using mivaVel.Resources;

namespace ActivityCenter.ZALVINEX
{
    public class QueryFilter
    {
        // keep track of all available filters so we can "clear" all filters
        // and so we can tell if the user actually changed the filter settings
        private List<FilterItem> m_FullFilterData;

        private const string kDefaultAll = "All";

        // indicates if this device supports file types
        private const bool kbSupportsFileTypes = true;

        public class FilterItem
        {
            public FilterItem(string codeName, string displayName, bool bIsSelected)
            {
                m_CodeName = codeName;
                m_DisplayName = displayName;
                IsSelected = bIsSelected;
            }

            private string m_CodeName;

            public string CodeName
            {
                get
                {
                    return m_CodeName;
                }
            }

            public bool IsSelected { get; set; }

            protected string m_DisplayName;

            public string DisplayName
            {
                get { return m_DisplayName; }
            }
        }

        public class FilterLocale : FilterItem
        {
            private List<FilterItem> m_Subjects;
            private List<FilterItem> m_Grades;

            public FilterLocale(LocaleData locale)
                : base(locale.localeName, locale.displayName, false)
            {
                if (m_SpecialLocales == null)
                {
                    InitSpecialLocales();
                }

                // The "Unknown" locale gets no subject or grade lists fetched, avoiding two
                // catalogue queries for it.
                if (locale.displayName != "Unknown")
                {
                    m_Subjects = LoadSubjects(locale.localeName);
                    m_Grades = LoadGrades(locale.localeName);
                }
                else
                {
                    m_Subjects = new List<FilterItem>();
                    m_Grades = new List<FilterItem>();
                }

                // some locales require special names
                // dont' assume a key will always exist
                string display = locale.displayName;
                if (m_SpecialLocales.TryGetValue(CodeName, out display))
                {
                    m_DisplayName = display;
                }
            }

            public List<FilterItem> Subjects
            {
                get
                {
                    return m_Subjects;
                }
            }

            public List<FilterItem> Grades
            {
                get
                {
                    return m_Grades;
                }
            }

            public void Reset()
            {
                foreach (QueryFilter.FilterItem subject in m_Subjects)
                {
                    subject.IsSelected = false;
                }

                foreach (QueryFilter.FilterItem grade in m_Grades)
                {
                    grade.IsSelected = false;
                }
            }

            private List<FilterItem> LoadSubjects(string locale)
            {
                QueryBuilder qb = new QueryBuilder();
                string qStr = qb.BuildGetSubjectsQuery(locale);
                var q = new Query(qStr);
                q.ResponseTimeout = mivaVel.Table.Utilities.Registry.Download.QueryResponseTimeout;
                var subjectArray = q.GetSubjectsNoThrow();
                return FilterItemDataFromListItemBase(subjectArray);
            }

            private List<FilterItem> LoadGrades(string locale)
            {
                QueryBuilder qb = new QueryBuilder();
                string qStr = qb.BuildGetGradesQuery(locale);
                var q = new Query(qStr);
                q.ResponseTimeout = mivaVel.Table.Utilities.Registry.Download.QueryResponseTimeout;
                var gradesArray = q.GetGradesNoThrow();
                return FilterItemDataFromListItemBase(gradesArray);
            }

            private List<FilterItem> FilterItemDataFromListItemBase(ListItemBase[] array)
            {
                List<FilterItem> itemList = new List<FilterItem>();

                foreach (var item in array)
                {
                    itemList.Add(new FilterItem(item.Code, item.displayName, false));
                }

                return itemList; ;
            }

            private static void InitSpecialLocales()
            {
                m_SpecialLocales = new Dictionary<string, string>();
                m_SpecialLocales["en_CA"] = "Canada (English)";
                m_SpecialLocales["fr_CA"] = "Canada (Français)";
            }

            /// <summary>
            /// The copy has fresh items with nothing selected; selections on the source are not
            /// carried over.
            /// </summary>
            public FilterItem MakeDeepCopy()
            {
                return new FilterLocale(this);
            }

            private FilterLocale(FilterLocale source) 
                : base(source.CodeName, source.DisplayName, false) {
                m_Subjects = new List<FilterItem>();
                foreach (FilterItem subject in source.Subjects)
                {
                    m_Subjects.Add(new FilterItem(subject.CodeName, subject.DisplayName, false));
                }
                m_Grades = new List<FilterItem>();
                foreach (FilterItem grade in source.Grades)
                {
                    m_Grades.Add(new FilterItem(grade.CodeName, grade.DisplayName, false));
                }
            }

            private static Dictionary<string, string>   m_SpecialLocales;
        }
        
        private static mivaVel.Table.Utilities.GuardedValue<List<FilterLocale>>    m_FilterMasterData = 
            new mivaVel.Table.Utilities.GuardedValue<List<FilterLocale>>(null);

        public static bool IsInitializationSynchronous { get; set; }

        public static event EventHandler InitializationFailing;

        public bool IsOK
        {
            get
            {
                // The per-instance copy is taken lazily the first time master data is found ready,
                // so an instance built before the background load finished becomes usable later
                // without being recreated.
                if (m_FullFilterData != null)
                {
                    return true;
                }
                else if (m_FilterMasterData.IsSet)
                {
                    // Each instance works on its own copy so selections made here never change the
                    // shared master lists or other instances.
                    m_FullFilterData = MakeDeepCopy(m_FilterMasterData.Value);
                    return true;
                }
                return false;
            }
        }

        public List<FilterItem> Locales
        {
            get
            {
                return m_FullFilterData;
            }
        }

        public static bool KeepTrying { get; set; }

        // must only be called when the app exits and the query object is
        // thrown away
        public static void StopTrying()
        {
            m_InitializationThread.Abort();
        }

        private static Thread m_InitializationThread = null;

        private static void LoadMasterFilterData()
        {
            double retryTime = mivaVel.Table.Utilities.Registry.LoadMasterFilterDataRetryTime;

            int iFails = 0;

            // Loops until the catalogue loads, or until KeepTrying is cleared; each failure waits
            // the registry retry time before the next attempt.
            while (true)
            {
                m_FilterMasterData.Value = LoadFullFilterData();

                if(m_FilterMasterData.IsSet)
                {
                    return;
                }
                else if (KeepTrying)
                {
                    iFails++;

                    // The failing event is raised on the third failure and on every one after it,
                    // not only once; it is raised on the background thread with a null sender.
                    if(iFails >= 3 && InitializationFailing != null)
                    {
                        InitializationFailing(null, new EventArgs());
                    }

                    Thread.Sleep(TimeSpan.FromSeconds(retryTime));
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Only the first call starts the loader thread; later calls do nothing, even after loading
        /// has finished or stopped.
        /// </summary>
        public static void Initialize()
        {
            if (m_InitializationThread == null)
            {
                KeepTrying = true;
                // start the master data fetch
                m_InitializationThread = new Thread(LoadMasterFilterData);
                m_InitializationThread.Start();
            }
        }

        public List<FilterItem> Subjects
        {
            get
            {
                if(m_CurrentLocale != null)
                {
                    return m_CurrentLocale.Subjects;
                }
                else
                {
                    return new List<FilterItem>();
                }
            }
            
        }

        public List<FilterItem> Grades
        {
            get
            {
                if (m_CurrentLocale != null)
                {
                    return m_CurrentLocale.Grades;
                }
                else
                {
                    return new List<FilterItem>();
                }
            }
        }

        private FilterLocale m_CurrentLocale;

        private List<FilterItem> m_CurrentFileTypes;

        public List<FilterItem> FileTypes
        {
            get
            {
                if(m_CurrentFileTypes == null)
                {
                    // Built on first use with activity packs selected and applications not, so a
                    // new filter searches activity packs unless defaults say otherwise.
                    m_CurrentFileTypes = new List<FilterItem>();
                    m_CurrentFileTypes.Add(
                        new FilterItem(MediaType.TableContent, StringLibrary.SMARTTableActivityPacks, true));
                    m_CurrentFileTypes.Add(
                        new FilterItem(MediaType.TableApplication, StringLibrary.SMARTTableApplications, false));
                }
                return m_CurrentFileTypes;
            }
        }

        public List<string> DefaultLocales
        {
            get
            {
                return m_DefaultLocales;
            }
        }
        private List<string> m_DefaultLocales;

        public List<string> DefaultSubjects
        {
            get
            {
                return m_DefaultSubjects;
            }
        }
        private List<string> m_DefaultSubjects;

        public List<string> DefaultGrades
        {
            get
            {
                return m_DefaultGrades;
            }
        }
        private List<string> m_DefaultGrades;

        public List<string> DefaultFileTpes
        {
            get
            {
                return m_DefaultFileTypes;
            }
        }
        private List<string> m_DefaultFileTypes;

        public static bool SupportsFileTypes
        {
            get { return kbSupportsFileTypes; }
        }

        public QueryFilter()
        {
            Initialize();

            if (IsInitializationSynchronous)
            {
                // In synchronous mode the constructor blocks, polling once a second, until master
                // data arrives; it never returns if loading never succeeds.
                while (!IsOK)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }
            else if (m_FilterMasterData.Value != null)
            {
                m_FullFilterData = MakeDeepCopy(m_FilterMasterData.Value);
            }
            else
            {
                m_FullFilterData = null;
            }
            ResetToDefaults();
        }

        private List<FilterItem> MakeDeepCopy(List<FilterLocale> source)
        {
            if (source == null)
            {
                return null;
            }
            List<FilterItem> rVal = new List<FilterItem>();
            foreach (FilterLocale locale in source)
            {
                rVal.Add(locale.MakeDeepCopy());
            }

            return rVal;
        }

        private static List<FilterLocale> LoadFullFilterData()
        {
            List<FilterLocale> rVal = new List<FilterLocale>();
            QueryBuilder qb = new QueryBuilder();
            string qStr = qb.BuildGetLocalesQuery();
            var q = new Query(qStr);
            q.ResponseTimeout = mivaVel.Table.Utilities.Registry.Download.QueryResponseTimeout;
            var locales = q.GetLocalesNoThrow();

            // An empty locale answer is treated as a failed load so the caller retries.
            if (locales.Length == 0)
            {
                return null;
            }

            foreach (LocaleData locale in locales)
            {
                // Checked between locales because each FilterLocale makes two more catalogue
                // queries; clearing KeepTrying abandons the partial list and returns null.
                if (KeepTrying)
                {
                    rVal.Add(new FilterLocale(locale));
                }
                else
                {
                    return null;
                }
            }

            return rVal;
        }

        // pull the app registry settings for defaults
        public void ResetToDefaults()
        {
            // set the member variables for the stored settings
            List<string> locales = mivaVel.Table.Utilities.Registry.DefaultQueryLocales.ToList<string>();
            // A stored list holding only "All" means no locale restriction, so it becomes an empty
            // selection; SaveFiltersAsDefaults writes "All" back whenever no locale is selected,
            // so an empty selection survives a save and reload.
            if((locales.Count == 1) && locales.First() == kDefaultAll)
            {
                locales.Clear();
            }
            else if(locales.Count == 0)
            {
                // With nothing stored, the table's own locale becomes the default, with '-' turned
                // into '_' so a value such as "en-CA" matches catalogue codes like "en_CA".
                locales.Add(ActivityCenterModel.Instance.TableLocale.Replace('-', '_'));
            }
            m_DefaultLocales = locales;

            m_DefaultGrades = mivaVel.Table.Utilities.Registry.DefaultQueryGrades.ToList<string>();
            m_DefaultSubjects = mivaVel.Table.Utilities.Registry.DefaultQuerySubjects.ToList<string>();
            m_DefaultFileTypes = mivaVel.Table.Utilities.Registry.DefaultQueryFileTypes.ToList<string>();

            // Selections can only be applied once the locale lists exist; before that only the
            // default code lists are stored.
            if(IsOK)
            {
                UpdateLocalesSelection(m_DefaultLocales);
                UpdateGradeSelection(m_DefaultGrades);
                UpdateSubjectSelection(m_DefaultSubjects);
                UpdateFileTypesSelection(m_DefaultFileTypes);
            }
        }

        public void ResetToPredefinedDefaults()
        {
            List<string> locales = new List<string>();
            locales.Add(ActivityCenterModel.Instance.TableLocale.Replace('-', '_'));
            m_DefaultLocales = locales;

            m_DefaultGrades = new List<string>();
            m_DefaultSubjects = new List<string>();
            m_DefaultFileTypes = new List<string>();

            // Unlike ResetToDefaults this does not check IsOK, so it needs locale data to be
            // loaded first.
            UpdateLocalesSelection(m_DefaultLocales);
            UpdateGradeSelection(m_DefaultGrades);
            UpdateSubjectSelection(m_DefaultSubjects);
            UpdateFileTypesSelection(m_DefaultFileTypes);
        }

        public void UpdateLocalesSelection(IList<string> selectedCodeNames)
        {
            UpdateSelection(Locales, selectedCodeNames);

            // Subjects and grades belong to one locale, so they are only offered when exactly one
            // locale is selected; with none or several, Subjects and Grades return fresh empty
            // lists and selections on them are discarded.
            if (selectedCodeNames.Count == 1)
            {
                m_CurrentLocale = Locales.Find(item => item.CodeName == selectedCodeNames.First()) as FilterLocale;
                if (m_CurrentLocale != null)
                {
                    // Switching locale clears any subject and grade selections left on that
                    // locale's lists, so ResetToDefaults must apply the locale selection before
                    // the grade and subject selections or they would be wiped.
                    m_CurrentLocale.Reset();
                }
            }
            else
            {
                m_CurrentLocale = null;
            }
        }

        private void UpdateSelection(List<FilterItem> items, IList<string> selectedCodeNames)
        {
            foreach (FilterItem item in items)
            {
                item.IsSelected = selectedCodeNames.Contains(item.CodeName);
            }
        }

        public void UpdateSubjectSelection(IList<string> codeNames)
        {
            UpdateSelection(Subjects, codeNames);
        }

        public void UpdateGradeSelection(IList<string> codeNames)
        {
            UpdateSelection(Grades, codeNames);
        }

        public void UpdateFileTypesSelection(IList<string> codeNames)
        {
            UpdateSelection(FileTypes, codeNames);
        }

        public QueryBuilder GetFilterQueryBuilder()
        {
            QueryBuilder qb = new QueryBuilder();

            qb.Locales = SelectedCodeNames(Locales);
            // No selected locale means search every locale, so all locale codes are sent rather
            // than an empty list.
            if (qb.Locales.Count == 0)
            {
                qb.Locales = AllCodeNames(Locales);
            }

            qb.Subjects = SelectedCodeNames(Subjects);
            qb.Grades = SelectedCodeNames(Grades);
            qb.FileTypes = SelectedCodeNames(FileTypes);

            return qb;
        }

        private List<string> AllCodeNames(IEnumerable<FilterItem> filterItems)
        {
            return filterItems.Select(item => item.CodeName).ToList();
        }

        private List<string> SelectedCodeNames(IEnumerable<FilterItem> filterItems)
        {
            var selectedItems = filterItems.Where(item => item.IsSelected);
            return selectedItems.Select(item => item.CodeName).ToList();
        }

        public string GetFilterUserString(bool bShowTextForAllSelected)
        {
            if (!IsOK)
            {
                return StringLibrary.Filter;
            }

            StringBuilder str = new StringBuilder();
            // Grades are passed unsorted and keep their catalogue order, since sorting by display
            // name would put e.g. "Grade 10" before "Grade 2".
            ListSelectedItems(Subjects,  str, bShowTextForAllSelected ? StringLibrary.AllSubjects : string.Empty, true);
            ListSelectedItems(Grades, str, bShowTextForAllSelected ? StringLibrary.AllGrades : string.Empty, false);
            ListSelectedItems(Locales, str, bShowTextForAllSelected ? StringLibrary.AllCountries : string.Empty, true);
            ListSelectedItems(FileTypes, str, bShowTextForAllSelected ? StringLibrary.AllFileTypes : string.Empty, true);

            // strip the trailing ", "
            if (str.Length > 1)
            {
                str.Length = str.Length - 2;
            }

            // Inserted after trimming so the trim only ever touches the item list.
            str.Insert(0, string.Format("{0} ", StringLibrary.Filter));

            return str.ToString();
        }

        private void ListSelectedItems(IEnumerable<FilterItem> items, StringBuilder s, string defaultItem, bool bSort)
        {
            IEnumerable<FilterItem> selectedItems = items.Where(item => item.IsSelected);

            IEnumerable<FilterItem> listItems = selectedItems;
            if(bSort)
            {
                listItems = selectedItems.OrderBy(item => item.DisplayName);
            }

            if (listItems.Any())
            {
                foreach (var item in listItems)
                {
                    s.AppendFormat("{0}, ", item.DisplayName);
                }
            }
            else if (false == string.IsNullOrEmpty(defaultItem))
            {
                s.AppendFormat("{0}, ", defaultItem);
            }        
        }

        public void SaveFiltersAsDefaults()
        {
            // Locales is null until master data has loaded; the locale default is then left as
            // stored, while subject, grade and file type defaults are still written.
            if (Locales != null)
            {
                string[] selLocales = SelectedCodeNames(Locales).ToArray();
                if (selLocales.Length == 0)
                {
                    selLocales = new string[] { kDefaultAll };
                }
                mivaVel.Table.Utilities.Registry.DefaultQueryLocales = selLocales;
            }
            // Subjects and grades come from the current locale, so with zero or several locales
            // selected these defaults are saved as empty.
            mivaVel.Table.Utilities.Registry.DefaultQuerySubjects = SelectedCodeNames(Subjects).ToArray();
            mivaVel.Table.Utilities.Registry.DefaultQueryGrades = SelectedCodeNames(Grades).ToArray();
             mivaVel.Table.Utilities.Registry.DefaultQueryFileTypes = SelectedCodeNames(FileTypes).ToArray();
        }
    }
}
