/*
 * Edits one vehicle specification held in a ModificationInfo: brand, model, year, engine filters,
 * modification, complectation, colour and a free name, checked against a catalog read through
 * ARP.InterOp.Api. Work runs in pairs. A Load step fills the cached fields (_marks, _models,
 * _years, _modifications, _modFilter) and records errors in _lastError. The Init callback passed
 * with it to XDialogs.LoadingDataDialog then copies those fields into the combo boxes. Leaving the
 * brand, model or year box loads the next level down, while leaving one of the four filter boxes
 * only narrows the cached modification list. Values not found in the catalog are kept as free text
 * with an empty id, and the drive and body panels then become user-editable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LANBEREX.InterOp;
using static LANBEREX.InterOp.Api;
using LANBEREX.Shared;
using Newtonsoft.Json;
using DRADELIN.Controls;
using static DRADELIN.Controls.XTypes;
using DRADELIN.Spec.Classes;

namespace DRADELIN.Spec
{   
    public partial class frmEditSpec : Form, EndActionInterface
    {
        /// <summary>
        /// True only while InitSpecification runs its load with a non-empty spec; the Leave and
        /// SelectedIndexChanged handlers return early while it is set, so selections made by
        /// InitData do not start reloads or overwrite _modInfo.
        /// </summary>
        protected bool _initData = false;

        /// <summary>
        /// The specification being edited; the handlers write into it as the user moves through the
        /// boxes, and ModInfo hands it out.
        /// </summary>
        protected ModificationInfo _modInfo = new ModificationInfo();
        /// <summary>
        /// Catalog version that every Api call receives by ref, so any of those calls can replace
        /// it; it is copied into ModInfo.DbVersion on read.
        /// </summary>
        private string _dbVersion = "";
        /// <summary>
        /// Fetched once and then reused; its last entry is taken as the newest version by LoadData
        /// and btnClear_Click.
        /// </summary>
        private List<string> _availableDbVersions = null;

        /// <summary>
        /// Reset by each Load step and overwritten by each Api call's out parameter, so after a
        /// chain of calls it holds the result of the last call made.
        /// </summary>
        protected string _lastError = "";
        /// <summary>
        /// Cleared at the start of each Load step and set again at its end, outside the try, so it
        /// returns to true even after an exception; ActionFinished exposes it.
        /// </summary>
        protected bool _actionFinished = true;

        /// <summary>
        /// Cached catalog lists for the current brand, model and year; a Load step fills them and
        /// an Init callback copies them into the matching combo boxes.
        /// </summary>
        private List<ARP.InterOp.XMarka> _marks = null;
        private List<ARP.InterOp.XModel> _models = null;
        private List<int> _years = null;
        private List<ARP.InterOp.XModification> _modifications = null;
        /// <summary>
        /// Distinct engine, transmission, volume and power values that fill the four filter boxes;
        /// LoadData and LoadModifications drop _modifications when this comes back null, so a list
        /// is never shown without its filter.
        /// </summary>
        private ARP.InterOp.XModFilter _modFilter = null;

        /// <summary>
        /// Set from the search dialog in btnLoadFromAct_Click; LoadActData uses its DocKey to fetch
        /// the full act.
        /// </summary>
        private ActInfo _actInfo = null;
        private Act _act = null;

        public frmEditSpec()
        {
            InitializeComponent();
            // Starts the drive drop-down on its first entry so it holds a selection before it is
            // ever shown.
            this.ddlCustomPrivod.SelectedIndex = 0;
        }

        public ActInfo ActInfo
        {
            get { return _actInfo; }
        }

        /// <summary>
        /// Folds the colour, free name, complectation and current catalog version into _modInfo
        /// before returning it, so the result always matches what is on screen.
        /// </summary>
        public ModificationInfo ModInfo
        {
            get
            {
                if (_modInfo != null)
                {
                    _modInfo.DbVersion = _dbVersion;
                    _modInfo.Color = txtColor.Text;
                    _modInfo.FrendlyName = txtFrendlyName.Text;

                    // A complectation picked from the list wins; otherwise whatever the user typed
                    // is kept, so values outside the catalog survive.
                    if (ddlComplectations.SelectedItem != null)
                    {
                        _modInfo.Complectation = ddlComplectations.SelectedItem.ToString();
                    }
                    else
                    {
                        _modInfo.Complectation = ddlComplectations.Text;
                    }
                }

                return _modInfo;
            }
        }

        /// <summary>
        /// Loads the catalog for the given spec and fills the form from it. A null spec starts a
        /// blank one, and an empty spec leaves _initData false, so InitData fills only the lists
        /// and does not try to select values.
        /// </summary>
        public void InitSpecification (ModificationInfo mod)
        {
            if (mod != null)
            {
                // Takes mod.Clone and its DbVersion, so LoadData asks for the same catalog version
                // the spec was made with.
                _modInfo = mod.Clone;
                _dbVersion = _modInfo.DbVersion;
            }
            else
            {
                _modInfo = new ModificationInfo();
            }

            if (!_modInfo.IsEmpty)
            {
                _initData = true;
            }

            XDialogs.LoadingDataDialog(this.LoadData, this, InitData);

            // Cleared after the loading dialog call so that later user edits in the Leave handlers
            // are processed again.
            _initData = false;
        }
        /// <summary>
        /// Callback after LoadData that rebuilds every box from the cached lists. When _initData is
        /// set, it then selects the saved values level by level: brand, model, year, filters,
        /// modification, complectation. At each level, a value with no matching catalog id is
        /// written as plain text and the deeper levels fall back to the saved filter values.
        /// </summary>
        private void InitData(object sender, EventArgs e)
        {
            try
            {
                // Empties every box from brand down to the info panels, since ClearBrandsFilter
                // chains through the other Clear*Filter methods, so repeated loads do not add
                // items twice.
                ClearBrandsFilter();

                if (string.IsNullOrEmpty(_lastError))
                {
                    if (_marks != null)
                    {
                        foreach (ARP.InterOp.XMarka m in _marks)
                        {
                            ddlBrands.Items.Add(m);
                        }
                    }

                    if (_models != null)
                    {
                        foreach (ARP.InterOp.XModel m in _models)
                        {
                            ddlModels.Items.Add(m);
                        }
                    }

                    if (_years != null)
                    {
                        foreach (int m in _years)
                        {
                            ddlYears.Items.Add(m);
                        }
                    }

                    if (_modFilter != null)
                    {
                        InitDdl(_modFilter.Engines, ddlEngines);
                        InitDdl(_modFilter.Transmissions, ddlTransmissions);
                        InitDdl(_modFilter.V3s, ddlV3s);
                        InitDdl(_modFilter.PowerLSs, ddlPowerLSs);
                    }

                    if (_modifications != null)
                    {
                        foreach (ARP.InterOp.XModification m in _modifications)
                        {
                            ddlModifications.Items.Add(m);
                        }
                    }

                    if (_initData)
                    {
                        txtColor.Text = _modInfo.Color;
                        txtFrendlyName.Text = _modInfo.FrendlyName;

                        // Only a brand with a catalog id is looked up in the list; a free-text
                        // brand goes to the else branch below and is shown by title alone.
                        if (_modInfo.Marka != null && !_modInfo.Marka.IsEmptyId)
                        {
                            bool foundBrand = false;
                            foreach (object m in ddlBrands.Items)
                            {
                                if ((m as ARP.InterOp.XMarka).id == _modInfo.Marka.id)
                                {
                                    ddlBrands.SelectedItem = m;
                                    foundBrand = true;
                                    break;
                                }
                            }

                            // The id was not among the loaded brands, for example when the spec
                            // came from another catalog version, so the title is shown as typed
                            // text instead.
                            if (!foundBrand)
                            {
                                ddlBrands.Text = _modInfo.Marka.title;
                            }

                            if (_modInfo.Model != null && !_modInfo.Model.IsEmptyId)
                            {
                                bool foundModel = false;
                                foreach (object m in ddlModels.Items)
                                {
                                    if ((m as ARP.InterOp.XModel).id == _modInfo.Model.id)
                                    {
                                        ddlModels.SelectedItem = m;
                                        foundModel = true;
                                        break;
                                    }
                                }

                                if (!foundModel)
                                {
                                    ddlModels.Text = _modInfo.Model.title;
                                }

                                // A year of zero or less means no year was chosen, so the else
                                // branch shows only the saved filter values.
                                if (_modInfo.Year > 0)
                                {
                                    bool foundYear = false;
                                    foreach (object m in ddlYears.Items)
                                    {
                                        // Items are boxed ints added from _years, hence the
                                        // conversion both for the comparison and for the
                                        // SelectedItem assignment.
                                        if (Convert.ToInt32(m) == _modInfo.Year)
                                        {
                                            ddlYears.SelectedItem = Convert.ToInt32(m);
                                            foundYear = true;
                                            break;
                                        }
                                    }

                                    if (!foundYear)
                                    {
                                        ddlYears.Text = _modInfo.Year.ToString();
                                    }

                                    // With a catalog modification, its own engine, transmission,
                                    // volume and power fill the filter boxes. The list is then
                                    // filtered and the matching entry selected, which also loads
                                    // its complectations.
                                    if (_modInfo.Modification != null && !_modInfo.Modification.IsEmptyId)
                                    {
                                        if (_modInfo.Modification.EngineType != "") SetDdlValue(ddlEngines, _modInfo.Modification.EngineType);
                                        if (_modInfo.Modification.Transmission != "") SetDdlValue(ddlTransmissions, _modInfo.Modification.Transmission);
                                        if (_modInfo.Modification.V3 != "") SetDdlValue(ddlV3s, _modInfo.Modification.V3);
                                        if (_modInfo.Modification.PowerLS != "") SetDdlValue(ddlPowerLSs, _modInfo.Modification.PowerLS);

                                        // Called directly because setting the box text does not
                                        // raise Leave; it rebuilds ddlModifications from the
                                        // filter values just set.
                                        this.FilterModifications(null, null);

                                        foreach (object m in ddlModifications.Items)
                                        {
                                            if ((m as ARP.InterOp.XModification).id == _modInfo.Modification.id)
                                            {
                                                ddlModifications.SelectedItem = m;
                                                InitDdl(_modInfo.Modification.comlectations, ddlComplectations);
                                                SetDdlValue(ddlComplectations, _modInfo.Complectation);
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No catalog modification, so the filters come from the
                                        // values the user last entered, and each empty one is
                                        // skipped.
                                        if (_modInfo.ModificationFilterValue.Engine != "") SetDdlValue(ddlEngines, _modInfo.ModificationFilterValue.Engine);
                                        if (_modInfo.ModificationFilterValue.Transmission != "") SetDdlValue(ddlTransmissions, _modInfo.ModificationFilterValue.Transmission);
                                        if (_modInfo.ModificationFilterValue.V3 != "") SetDdlValue(ddlV3s, _modInfo.ModificationFilterValue.V3);
                                        if (_modInfo.ModificationFilterValue.PowerLS != "") SetDdlValue(ddlPowerLSs, _modInfo.ModificationFilterValue.PowerLS);
                                    }
                                }
                                else
                                {
                                    SetDdlValue(ddlEngines, _modInfo.ModificationFilterValue.Engine);
                                    SetDdlValue(ddlTransmissions, _modInfo.ModificationFilterValue.Transmission);
                                    SetDdlValue(ddlV3s, _modInfo.ModificationFilterValue.V3);
                                    SetDdlValue(ddlPowerLSs, _modInfo.ModificationFilterValue.PowerLS);
                                }
                            }
                            else
                            {
                                // Brand is from the catalog but the model is not, so model, year
                                // and filters can only be shown as text.
                                ddlModels.Text = _modInfo.Model != null ? _modInfo.Model.title : "";

                                if (_modInfo.Year > 0)
                                {
                                    ddlYears.Text = _modInfo.Year.ToString();
                                }

                                if (_modInfo.ModificationFilterValue != null)
                                {
                                    SetDdlValue(ddlEngines, _modInfo.ModificationFilterValue.Engine);
                                    SetDdlValue(ddlTransmissions, _modInfo.ModificationFilterValue.Transmission);
                                    SetDdlValue(ddlV3s, _modInfo.ModificationFilterValue.V3);
                                    SetDdlValue(ddlPowerLSs, _modInfo.ModificationFilterValue.PowerLS);
                                }
                            }
                        }
                        else
                        {
                            // Brand has no catalog id, so none of the lists below it were loaded
                            // and everything is restored as plain text.
                            ddlBrands.Text = _modInfo.Marka != null ? _modInfo.Marka.title : "";
                            ddlModels.Text = _modInfo.Model != null ? _modInfo.Model.title : "";

                            if (_modInfo.Year > 0)
                            {
                                ddlYears.Text = _modInfo.Year.ToString();
                            }

                            if (_modInfo.ModificationFilterValue != null)
                            {
                                SetDdlValue(ddlEngines, _modInfo.ModificationFilterValue.Engine);
                                SetDdlValue(ddlTransmissions, _modInfo.ModificationFilterValue.Transmission);
                                SetDdlValue(ddlV3s, _modInfo.ModificationFilterValue.V3);
                                SetDdlValue(ddlPowerLSs, _modInfo.ModificationFilterValue.PowerLS);
                            }
                        }

                        // Fills the info panels and complectation list from the restored
                        // modification, or the custom drive and body values when there is none,
                        // then reselects the saved complectation.
                        SetModificationValues();
                        SetDdlValue(ddlComplectations, _modInfo.Complectation);
                    }
                }
                else
                {
                    // Reached when LoadData recorded an error, including a failed version or brand
                    // request; the lists are left empty.
                    MessageBox.Show($"На данный момент база моделей недоступна. Обратитесь в техническую поддержку с просьбой выполнить перезагрузку сервиса.\nОригинальный код ошибки: {_lastError}");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"В процессе инициализации данных произошли ошибки. Оригинальный код ошибки: {ex.Message}");
            }
        }
        /// <summary>
        /// Clears the brand box and, through ClearModelsFilter, every box below it.
        /// </summary>
        protected void ClearBrandsFilter()
        {
            ddlBrands.Items.Clear();
            ddlBrands.Text = "";

            ClearModelsFilter();
        }
        /// <summary>
        /// Loads everything InitData needs in one pass. It takes the version list (once) and the
        /// brands, then, when a saved spec is being restored, the models, years, modifications and
        /// filter along the saved path. Each request runs only if the previous one returned data,
        /// so an error at one level leaves every deeper list null.
        /// </summary>
        private void LoadData()
        {
            _actionFinished = false;

            _marks = null;
            _models = null;
            _years = null;
            _modifications = null;
            _modFilter = null;
            _lastError = "";

            try
            {
                if (_availableDbVersions == null)
                {
                    _availableDbVersions = ARP.InterOp.Api.GetAvailableDbVersions(out _lastError);
                }

                // With no version yet, for example on a new spec, the last listed version is used.
                // A spec restored in InitSpecification keeps its own.
                if (string.IsNullOrEmpty(_dbVersion) && _availableDbVersions != null && _availableDbVersions.Count > 0)
                {
                    _dbVersion = _availableDbVersions.Last();
                }

                _marks = ARP.InterOp.Api.GetBrands(ref _dbVersion, out _lastError);

                if (_marks != null && _initData)
                {
                    // A brand saved as free text is matched case-insensitively against the catalog
                    // titles; on a match it gains the catalog id, so the model lookup can follow.
                    // For example, a saved title "bmw" with no id picks up the catalog entry
                    // titled "BMW".
                    if (_modInfo.Marka != null && _modInfo.Marka.IsEmptyId)
                    {
                        ARP.InterOp.XMarka m = _marks.Where(x => x.title.ToLower() == _modInfo.Marka.title.ToLower()).FirstOrDefault();
                        if (m != null)
                        {
                            _modInfo.Marka = m;
                        }
                    }

                    if (_modInfo.Marka != null && !_modInfo.Marka.IsEmptyId)
                    {
                        _models = ARP.InterOp.Api.GetModels(_modInfo.Marka.id, ref _dbVersion, out _lastError);

                        // Years and modifications need both ids, which IsCatalogMarkaAndModel
                        // checks; the saved year is passed as is, including values of zero or
                        // less.
                        if (_models != null && IsCatalogMarkaAndModel())
                        {
                            _years = ARP.InterOp.Api.GetYears(_modInfo.Marka.id, _modInfo.Model.id, ref _dbVersion, out _lastError);     
                            
                            if (_years != null)
                            {
                                _modifications = ARP.InterOp.Api.GetModificationsByYear(_modInfo.Marka.id, _modInfo.Model.id, _modInfo.Year, ref _dbVersion, out _lastError);

                                if (_modifications != null)
                                {
                                    _modFilter = ARP.InterOp.Api.GetModFilter(_modInfo.Marka.id, _modInfo.Model.id, _modInfo.Year, ref _dbVersion, out _lastError);

                                    // Keeps the modification list and its filter paired: without
                                    // the filter values the list is dropped as well.
                                    if (_modFilter == null)
                                    {
                                        _modifications = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
            }

            _actionFinished = true;
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            XDialogs.CloseForm(this);
        }

        public bool ActionFinished
        {
            get { return _actionFinished; }
            set { _actionFinished = value; }
        }

        public string LoadingError { get; set; }

        /// <summary>
        /// Commits the brand when focus leaves the box. A catalog brand that differs from the
        /// current one replaces it and starts a model load. Text with no catalog match is stored as
        /// a free-text brand, and every dependent list is cleared because it no longer applies.
        /// </summary>
        private void ddlBrands_Leave(object sender, EventArgs e)
        {
            if (!_initData)
            {
                ARP.InterOp.XMarka m = null;
                if (ddlBrands.SelectedItem != null)
                {
                    m = ddlBrands.SelectedItem as ARP.InterOp.XMarka;
                }
                else
                {
                    // The user may type instead of choosing, so the text is matched against the
                    // item titles ignoring case; the first match wins.
                    foreach (object i in ddlBrands.Items)
                    {
                        if ((i as ARP.InterOp.XMarka).title.ToLower() == ddlBrands.Text.ToLower())
                        {
                            m = i as ARP.InterOp.XMarka;
                            break;
                        }
                    }
                }

                if (m != null)
                {
                    // Choosing the same brand again is ignored, so the lists below keep their
                    // current contents.
                    if (_modInfo.Marka == null || (_modInfo.Marka != null && _modInfo.Marka.id != m.id))
                    {
                        _modInfo.Marka = m;
                        XDialogs.LoadingDataDialog(this.LoadModels, this, this.InitModels);
                    }
                }
                else
                {
                    if (_modInfo.Marka == null)
                    {
                        _modInfo.Marka = new ARP.InterOp.XMarka();
                    }
                    else
                    {
                        // The existing object is reused with its id blanked, which makes IsEmptyId
                        // true and marks the brand as free text while the title below keeps the
                        // typed value.
                        _modInfo.Marka.id = "";
                    }

                    _modInfo.Marka.title = ddlBrands.Text;

                    _models = null;
                    ddlModels.Items.Clear();

                    if (_modInfo.Model != null)
                    {
                        // Only the id is blanked, so the model title typed earlier stays but can
                        // no longer be used in catalog lookups.
                        _modInfo.Model.id = "";
                    }

                    _years = null;
                    ddlYears.Items.Clear();

                    _modifications = null;
                    _modInfo.Modification = null;
                    ddlEngines.Items.Clear();
                    ddlTransmissions.Items.Clear();
                    ddlV3s.Items.Clear();
                    ddlPowerLSs.Items.Clear();
                    ddlComplectations.Items.Clear();
                }
            }
        }

        /// <summary>
        /// Clears the model and year boxes, then every filter and result box through
        /// ClearModFilter.
        /// </summary>
        protected void ClearModelsFilter()
        {
            ddlModels.Items.Clear();
            ddlModels.Text = "";

            ddlYears.Items.Clear();
            ddlYears.Text = "";

            ClearModFilter();
        }
        /// <summary>
        /// Forgets the model, year and modification data for a new brand; Year -1 marks that no
        /// year is set.
        /// </summary>
        protected void ClearModelsData()
        {
            _models = null;
            _modInfo.Model = null;

            _years = null;
            _modInfo.Year = -1;

            _modifications = null;
        }
        /// <summary>
        /// Callback after LoadModels; it clears the model level and everything below before listing
        /// the new brand's models.
        /// </summary>
        private void InitModels(object sender, EventArgs e)
        {
            ClearModelsFilter();

            if (_models != null)
            {
                foreach (ARP.InterOp.XModel m in _models)
                {
                    ddlModels.Items.Add(m);
                }
            }
        }
        /// <summary>
        /// Fetches models for the current brand. Any exception is swallowed, leaving _models null,
        /// so InitModels shows an empty list.
        /// </summary>
        private void LoadModels()
        {
            _actionFinished = false;

            ClearModelsData();

            try
            {
                if (_modInfo.Marka != null && !_modInfo.Marka.IsEmptyId)
                {
                    _models = ARP.InterOp.Api.GetModels(_modInfo.Marka.id, ref _dbVersion, out _lastError);
                }
            }
            catch { }

            _actionFinished = true;
        }
        /// <summary>
        /// Mirrors ddlBrands_Leave one level down: a changed catalog model triggers LoadYears, and
        /// free text stores a model with an empty id and clears the year and modification lists.
        /// </summary>
        private void ddlModels_Leave(object sender, EventArgs e)
        {
            if (!_initData)
            {
                ARP.InterOp.XModel m = null;
                if (ddlModels.SelectedItem != null)
                {
                    m = ddlModels.SelectedItem as ARP.InterOp.XModel;
                }
                else
                {
                    foreach (object i in ddlModels.Items)
                    {
                        if ((i as ARP.InterOp.XModel).title.ToLower() == ddlModels.Text.ToLower())
                        {
                            m = i as ARP.InterOp.XModel;
                            break;
                        }
                    }
                }

                if (m != null)
                {
                    if (_modInfo.Model == null || (_modInfo.Model != null && _modInfo.Model.id != m.id))
                    {
                        _modInfo.Model = m;
                        XDialogs.LoadingDataDialog(this.LoadYears, this, this.InitYears);
                    }
                }
                else
                {
                    if (_modInfo.Model == null)
                    {
                        _modInfo.Model = new ARP.InterOp.XModel();
                    }
                    else
                    {
                        _modInfo.Model.id = "";
                    }

                    _modInfo.Model.title = ddlModels.Text;

                    _years = null;
                    ddlYears.Items.Clear();

                    _modifications = null;
                    _modInfo.Modification = null;
                    ddlEngines.Items.Clear();
                    ddlTransmissions.Items.Clear();
                    ddlV3s.Items.Clear();
                    ddlPowerLSs.Items.Clear();
                    ddlComplectations.Items.Clear();
                }
            }
        }
        /// <summary>
        /// Clears the year box and the filter and result boxes below it, keeping the model list.
        /// </summary>
        protected void ClearYearsFilter()
        {
            ddlYears.Items.Clear();
            ddlYears.Text = "";

            ClearModFilter();
        }
        /// <summary>
        /// Callback after LoadYears that lists the years for the chosen model.
        /// </summary>
        private void InitYears(object sender, EventArgs e)
        {
            ClearYearsFilter();

            if (_years != null)
            {
                foreach (int m in _years)
                {
                    ddlYears.Items.Add(m);
                }
            }
        }
        /// <summary>
        /// Year -1 marks that no year is chosen; the modification list and filter are dropped with
        /// it.
        /// </summary>
        protected void ClearYearsData()
        {
            _years = null;
            _modInfo.Year = -1;

            ClearModData();
        }
        /// <summary>
        /// Fetches years only when both brand and model have catalog ids; an exception resets the
        /// year data so no partial result is shown.
        /// </summary>
        private void LoadYears()
        {
            _actionFinished = false;

            ClearYearsData();

            try
            {
                if (IsCatalogMarkaAndModel())
                {
                    _years = ARP.InterOp.Api.GetYears(_modInfo.Marka.id, _modInfo.Model.id, ref _dbVersion, out _lastError);
                }
            }
            catch
            {
                this.ClearYearsData();
            }

            _actionFinished = true;
        }
        /// <summary>
        /// Accepts a typed or picked year. A year found in the catalog list and different from the
        /// current one triggers LoadModifications. Any other input is stored as-is and clears the
        /// modification lists.
        /// </summary>
        private void ddlYears_Leave(object sender, EventArgs e)
        {
            if (!_initData)
            {
                bool correctYear = false;
                int year = -1;

                // FirstOrDefault returns 0 when the year is absent, so the > 0 test means "found".
                // For example, "2015" with 2015 in _years passes, while "2031" not in the list
                // fails and is kept as a free year.
                if (int.TryParse(ddlYears.Text, out year) && _years != null && _years.Where(x => x == year).FirstOrDefault() > 0)
                {
                    correctYear = true;
                }

                if (correctYear)
                {
                    if (_modInfo.Year != year)
                    {
                        _modInfo.Year = year;
                        XDialogs.LoadingDataDialog(this.LoadModifications, this, this.InitModifications);
                    }
                }
                else
                {
                    // TryParse leaves year at 0 for text that is not a number, and zero or
                    // negative years are stored as 1900.
                    if (year <= 0) year = 1900;

                    _modInfo.Year = year;
                    _modifications = null;
                    _modInfo.Modification = null;
                    ddlEngines.Items.Clear();
                    ddlTransmissions.Items.Clear();
                    ddlV3s.Items.Clear();
                    ddlPowerLSs.Items.Clear();
                    ddlComplectations.Items.Clear();
                }
            }
        }
        /// <summary>
        /// Selects the first item whose text equals val exactly; with no match a non-empty val is
        /// written as typed text. For example, "2.0" against items "1.6" and "2.0" selects the
        /// second. An empty val with no match leaves the box as it was.
        /// </summary>
        protected void SetDdlValue(ComboBox ddl, string val)
        {
            bool setted = false;
            foreach (object m in ddl.Items)
            {
                if (m.ToString() == val)
                {
                    ddl.SelectedItem = m;
                    setted = true;
                    break;
                }
            }

            if (!setted && !string.IsNullOrEmpty(val))
            {
                ddl.Text = val;
            }
        }
        /// <summary>
        /// Replaces the box's items with vals; a null list just empties the box.
        /// </summary>
        protected void InitDdl(List<string> vals, ComboBox ddl)
        {
            ddl.Items.Clear();

            if (vals != null)
            {
                foreach (string m in vals)
                {
                    ddl.Items.Add(m);
                }
            }
        }
        /// <summary>
        /// Clears the four filter boxes and, through ClearModValues, the modification list,
        /// complectations and info panels.
        /// </summary>
        protected void ClearModFilter()
        {
            ddlEngines.Items.Clear();
            ddlEngines.Text = "";

            ddlTransmissions.Items.Clear();
            ddlTransmissions.Text = "";

            ddlV3s.Items.Clear();
            ddlV3s.Text = "";

            ddlPowerLSs.Items.Clear();
            ddlPowerLSs.Text = "";

            this.ClearModValues();
        }
        /// <summary>
        /// Resets the info panels to the "..." placeholder the designer also uses.
        /// </summary>
        protected void ClearModValues()
        {
            ddlModifications.Items.Clear();

            ddlComplectations.Items.Clear();
            ddlComplectations.Text = "";

            infoBody.Value = "...";
            infoEngine.Value = "...";
            infoGeneration.Value = "...";
            infoPrivod.Value = "...";
        }
        /// <summary>
        /// Callback after LoadModifications: fills the filter boxes from _modFilter and then builds
        /// the modification list from whatever filter text is still present.
        /// </summary>
        private void InitModifications(object sender, EventArgs e)
        {
            this.ClearModFilter();

            if (_modFilter != null)
            {
                InitDdl(_modFilter.Engines, ddlEngines);
                InitDdl(_modFilter.Transmissions, ddlTransmissions);
                InitDdl(_modFilter.V3s, ddlV3s);
                InitDdl(_modFilter.PowerLSs, ddlPowerLSs);
            }

            this.FilterModifications(null, null);
        }
        /// <summary>
        /// Returns the selected item's text, or the typed text when nothing is selected, so typed
        /// filters work the same as picked ones.
        /// </summary>
        protected string GetDdlValue(ComboBox ddl)
        {
            string val = "";
            if (ddl.SelectedItem != null)
            {
                val = ddl.SelectedItem.ToString();
            }
            else
            {
                val = ddl.Text;
            }

            return val;
        }
        /// <summary>
        /// Wired to Leave on all four filter boxes and called directly after loads. It rebuilds the
        /// modification list only when a filter value differs from the one stored in
        /// ModificationFilterValue, so leaving a box unchanged keeps the current selection.
        /// </summary>
        protected void FilterModifications(object sender, EventArgs e)
        {
            string engineValue = this.GetDdlValue(ddlEngines);
            string transmissionValue = this.GetDdlValue(ddlTransmissions);
            string v3Value = this.GetDdlValue(ddlV3s);
            string powerLSValue = this.GetDdlValue(ddlPowerLSs);

            if (engineValue != _modInfo.ModificationFilterValue.Engine || transmissionValue != _modInfo.ModificationFilterValue.Transmission || v3Value != _modInfo.ModificationFilterValue.V3 || powerLSValue != _modInfo.ModificationFilterValue.PowerLS)
            {
                // Clears the modification list before the new filter values are stored, so the
                // list is always rebuilt from scratch.
                this.ClearModValues();

                _modInfo.ModificationFilterValue.Engine = engineValue;
                _modInfo.ModificationFilterValue.Transmission = transmissionValue;
                _modInfo.ModificationFilterValue.V3 = v3Value;
                _modInfo.ModificationFilterValue.PowerLS = powerLSValue;

                if (_modifications != null)
                {
                    // Each non-empty filter narrows the list by exact match, and empty filters are
                    // skipped. For example, engine "A" and power "150" with empty transmission and
                    // volume keep only modifications with EngineType "A" and PowerLS "150".
                    List<ARP.InterOp.XModification> vals = _modifications;

                    if (!string.IsNullOrEmpty(engineValue))
                    {
                        vals = vals.Where(x => x.EngineType == engineValue).ToList();
                    }
                    if (!string.IsNullOrEmpty(transmissionValue))
                    {
                        vals = vals.Where(x => x.Transmission == transmissionValue).ToList();
                    }
                    if (!string.IsNullOrEmpty(v3Value))
                    {
                        vals = vals.Where(x => x.V3 == v3Value).ToList();
                    }
                    if (!string.IsNullOrEmpty(powerLSValue))
                    {
                        vals = vals.Where(x => x.PowerLS == powerLSValue).ToList();
                    }

                    foreach (ARP.InterOp.XModification m in vals)
                    {
                        ddlModifications.Items.Add(m);
                    }
                }
            }
        }
        /// <summary>
        /// Drops the modification list and its filter so the next load starts empty.
        /// </summary>
        protected void ClearModData()
        {
            _modifications = null;
            _modFilter = null;
        }
        /// <summary>
        /// Fetches modifications and their filter values for the chosen brand, model and year. An
        /// exception, or a null filter, leaves no modification list.
        /// </summary>
        private void LoadModifications()
        {
            _actionFinished = false;

            this.ClearModData();

            try
            {
                if (IsCatalogMarkaAndModel())
                {
                   _modifications = ARP.InterOp.Api.GetModificationsByYear(_modInfo.Marka.id, _modInfo.Model.id, _modInfo.Year, ref _dbVersion, out _lastError);

                    if (_modifications != null)
                    {
                        _modFilter = ARP.InterOp.Api.GetModFilter(_modInfo.Marka.id, _modInfo.Model.id, _modInfo.Year, ref _dbVersion, out _lastError);

                        if (_modFilter == null)
                        {
                            _modifications = null;
                        }
                    }
                }
            }
            catch
            {
                this.ClearModData();
            }

            _actionFinished = true;
        }
        /// <summary>
        /// With a catalog modification, the drive and body panels show its values read-only in
        /// Normal mode. Without one they show the user's own values in CustomEdit mode, which lets
        /// the ValueChanged handlers below offer the drop-downs. Generation and complectations come
        /// only from a catalog modification, and the complectation list is emptied when there is
        /// none.
        /// </summary>
        protected void SetModificationValues()
        {
            infoEngine.Value = _modInfo.EngineString;
            if (_modInfo.Modification != null)
            {
                infoPrivod.Value = _modInfo.Modification?.Privod ?? "...";
                infoPrivod.ViewMode = ctrlInfoPanel.CustomViewModes.Normal;

                infoBody.Value = _modInfo.Modification?.BodyType ?? "...";
                infoBody.ViewMode = ctrlInfoPanel.CustomViewModes.Normal;
            }
            else
            {
                infoPrivod.Value = _modInfo.ModificationFilterValue?.Privod;
                infoPrivod.ViewMode = ctrlInfoPanel.CustomViewModes.CustomEdit;

                infoBody.Value = _modInfo.ModificationFilterValue?.BodyType;
                infoBody.ViewMode = ctrlInfoPanel.CustomViewModes.CustomEdit;
            }        
            
            infoGeneration.Value = _modInfo.Modification?.Generation ?? "...";

            this.InitDdl(_modInfo.Modification?.comlectations, ddlComplectations);
        }
        /// <summary>
        /// Ignored while InitData restores a spec, because InitData selects the modification and
        /// complectation itself.
        /// </summary>
        private void ddlModifications_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_initData) return;

            _modInfo.Modification = ddlModifications.SelectedItem as ARP.InterOp.XModification;
            SetModificationValues();
        }
        /// <summary>
        /// Closes with OK; the edited values are left in ModInfo.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            XDialogs.CloseForm(this);
        }
        /// <summary>
        /// True only when both brand and model are catalog entries with ids, the condition every
        /// year and modification request depends on.
        /// </summary>
        protected bool IsCatalogMarkaAndModel()
        {
            bool showButton = false;

            if (_modInfo.Marka != null && _modInfo.Model != null && !_modInfo.Marka.IsEmptyId && !_modInfo.Model.IsEmptyId)
            {
                showButton = true;
            }

            return showButton;
        }

        public bool LoadActButtonVisibility
        {
            get { return this.btnLoadFromAct.Visible; }
            set { this.btnLoadFromAct.Visible = value; }
        }
        /// <summary>
        /// Only available when Config.EnableBaseDocs is on; a chosen act is then loaded with
        /// LoadActData and applied by InitActData.
        /// </summary>
        private void btnLoadFromAct_Click(object sender, EventArgs e)
        {
            if (Config.EnableBaseDocs)
            {
                frmBaseDocsSearch frm = new frmBaseDocsSearch();

                if (frm.ShowDialog() == DialogResult.OK)
                {
                    _actInfo = frm.ActInfo;

                    if (_actInfo != null)
                    {
                        XDialogs.LoadingDataDialog(this.LoadActData, this, this.InitActData);
                    }
                    else
                    {
                        MessageBox.Show("Ошибка загрузки акта осмотра. Скорее всего произошли ошибки при взаимодействии с сервисом basedocs.ru. Повторите операцию.");
                    }
                }
            }
            else
            {
                MessageBox.Show("Модуль акта осмотра не активирован в данной конфигурации.");
            }
        }
        /// <summary>
        /// Takes the first step numbered 0 from the act and, when it is a Step_Base, copies its
        /// vehicle data into a new spec. InitSpecification then reloads the whole form from that
        /// spec, just as for a saved one.
        /// </summary>
        private void InitActData(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_lastError))
            {
                MessageBox.Show($"В процессе загрузки акта осмотра произошли ошибки. Оригинальная ошибка: {_lastError}");
            }
            else if (_act != null && _act.Steps != null)
            {
                Step step = _act.Steps.Where(x => x.StepNumber == 0).FirstOrDefault();
                if (step != null && (step as Step_Base) != null)
                {
                    ModificationInfo mod = new ModificationInfo();
                    mod.Marka = (step as Step_Base).Brand;
                    mod.Model = (step as Step_Base).Model;
                    mod.Year = (step as Step_Base).Year;
                    mod.Color = (step as Step_Base).Color;
                    mod.Complectation = (step as Step_Base).Complectation;
                    mod.Modification = (step as Step_Base).Modification;

                    InitSpecification(mod);
                }
            }
        }
        /// <summary>
        /// Fetches the act by its DocKey. The token request and GetAct both write _lastError, so
        /// after this call it holds only GetAct's result. An act with no steps is discarded with an
        /// explanatory message.
        /// </summary>
        private void LoadActData()
        {
            _actionFinished = false;
            _lastError = "";

            try
            {
                if (_actInfo != null)
                {
                   _act = InspectionActFactory.GetAct(Config.GetCurrentBaseDocsToken(out _lastError), _actInfo.DocKey, out _lastError);
                    if (_act != null && _act.Steps == null)
                    {
                        _act = null;
                        _lastError = "Загруженный акт осмотра не содержит данных.";
                    }
                }
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;

            }

            _actionFinished = true;
        }
        private void infoEngine_ValueChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Cycles the custom drive value when the panel raises ValueChanged. In CustomEdit it
        /// switches to Edit and shows the drop-down preset to the current value. In Edit it hides
        /// the drop-down and stores the choice. SetModificationValues then puts the panel back into
        /// CustomEdit, since there is no catalog modification, so the cycle can repeat.
        /// </summary>
        private void infoPrivod_ValueChanged(object sender, EventArgs e)
        {
            if (infoPrivod.ViewMode == ctrlInfoPanel.CustomViewModes.CustomEdit)
            {
                infoPrivod.ViewMode = ctrlInfoPanel.CustomViewModes.Edit;
                ddlCustomPrivod.SelectedItem = infoPrivod.Value;
                ddlCustomPrivod.Visible = true;
            }
            else if (infoPrivod.ViewMode == ctrlInfoPanel.CustomViewModes.Edit)
            {
                infoPrivod.ViewMode = ctrlInfoPanel.CustomViewModes.View;
                ddlCustomPrivod.Visible = false;
                // The filter object may be null on a spec built elsewhere, so it is created before
                // the drive value is stored.
                if (_modInfo.ModificationFilterValue == null) _modInfo.ModificationFilterValue = new ModificationFilterValues();
                _modInfo.ModificationFilterValue.Privod = ddlCustomPrivod.SelectedItem?.ToString();
                this.SetModificationValues();
            }
        }

        /// <summary>
        /// Same two-step cycle as infoPrivod_ValueChanged, for the body type and its drop-down.
        /// </summary>
        private void infoBody_ValueChanged(object sender, EventArgs e)
        {
            if (infoBody.ViewMode == ctrlInfoPanel.CustomViewModes.CustomEdit)
            {
                infoBody.ViewMode = ctrlInfoPanel.CustomViewModes.Edit;
                ddlCustomBodyType.SelectedItem = infoBody.Value;
                ddlCustomBodyType.Visible = true;
            }
            else if (infoBody.ViewMode == ctrlInfoPanel.CustomViewModes.Edit)
            {
                infoBody.ViewMode = ctrlInfoPanel.CustomViewModes.View;
                ddlCustomBodyType.Visible = false;
                if (_modInfo.ModificationFilterValue == null) _modInfo.ModificationFilterValue = new ModificationFilterValues();
                _modInfo.ModificationFilterValue.BodyType = ddlCustomBodyType.SelectedItem?.ToString();
                this.SetModificationValues();
            }
        }

        /// <summary>
        /// Resets the form to a blank spec on the newest catalog version, keeping the colour and
        /// free name typed so far. When the current version is not the newest, LoadData reloads the
        /// lists first; the boxes are then refilled from the cached lists as InitData does.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (_availableDbVersions == null)
            {
                _availableDbVersions = ARP.InterOp.Api.GetAvailableDbVersions(out _lastError);
            }
            if (!string.IsNullOrEmpty(_lastError))
            {
                MessageBox.Show($"В процессе загрузки данных произошли ошибки. Оригинальный код ошибки: {_lastError}");
                return;
            }

            // Only a version change triggers a reload; otherwise the cached lists are reused
            // without a new request.
            if (_dbVersion != _availableDbVersions.Last())
            {
                _dbVersion = _availableDbVersions.Last();

                XDialogs.LoadingDataDialog(this.LoadData, this);
            }

            try
            {
                { // очистка основных данных
                    ClearBrandsFilter();

                    if (string.IsNullOrEmpty(_lastError))
                    {
                        if (_marks != null)
                        {
                            foreach (ARP.InterOp.XMarka m in _marks)
                            {
                                ddlBrands.Items.Add(m);
                            }
                        }

                        if (_models != null)
                        {
                            foreach (ARP.InterOp.XModel m in _models)
                            {
                                ddlModels.Items.Add(m);
                            }
                        }

                        if (_years != null)
                        {
                            foreach (int m in _years)
                            {
                                ddlYears.Items.Add(m);
                            }
                        }

                        if (_modFilter != null)
                        {
                            InitDdl(_modFilter.Engines, ddlEngines);
                            InitDdl(_modFilter.Transmissions, ddlTransmissions);
                            InitDdl(_modFilter.V3s, ddlV3s);
                            InitDdl(_modFilter.PowerLSs, ddlPowerLSs);
                        }

                        if (_modifications != null)
                        {
                            foreach (ARP.InterOp.XModification m in _modifications)
                            {
                                ddlModifications.Items.Add(m);
                            }
                        }

                        // A fresh spec replaces the old one, so the brand, model, year and filters
                        // chosen before are forgotten while the text boxes keep their contents.
                        _modInfo = new ModificationInfo
                        {
                            FrendlyName = txtFrendlyName.Text,
                            Color = txtColor.Text,
                            DbVersion = _dbVersion
                        };
                    }
                    else
                    {
                        MessageBox.Show($"В процессе загрузки данных произошли ошибки. Оригинальный код ошибки: {_lastError}");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"В процессе инициализации данных произошли ошибки. Оригинальный код ошибки: {ex.Message}");
            }
        }
    }
}
