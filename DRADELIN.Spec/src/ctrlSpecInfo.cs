/*
 * Shows a vehicle modification's details as nine titled panels laid out in two columns. Assigning
 * ModInfo refills every panel through InitModData, using "..." wherever a value is missing. The
 * Resize handler rebuilds the two-column layout.
 */
using LANBEREX.Shared;
using System;
using System.Drawing;
using System.Windows.Forms;
using DRADELIN.ARP.InterOp;
using DRADELIN.Controls;
using DRADELIN.Spec.Classes;

namespace DRADELIN.Spec
{
    public partial class ctrlSpecInfo : UserControl
    {
        protected ModificationInfo _modInfo;
        public ctrlSpecInfo()
        {
            InitializeComponent();
        }
        #region Поля
        public ModificationInfo ModInfo
        {
            get { return _modInfo; }
            set
            {
                _modInfo = value;
                // The setter refreshes the panels immediately, so assigning null resets all nine
                // to "...".
                InitModData();
            }
        }
        #endregion
        #region Методы
        protected void InitModData()
        {
            if (_modInfo != null)
            {
                // The model string is shown as given, with no "..." substitution for an empty
                // value.
                infoModel.Value = _modInfo.MarkaModelString;
                // A year of zero or less shows "...".
                infoYear.Value = _modInfo.Year > 0 ? _modInfo.Year.ToString() : "...";
                infoComplectation.Value = _modInfo.Complectation != "" ? _modInfo.Complectation : "...";
                infoBody.Value = _modInfo.BodyString != "" ? _modInfo.BodyString : "...";
                infoEngine.Value = _modInfo.EngineString != "" ? _modInfo.EngineString : "...";
				infoPrivod.Value = _modInfo.Privod != "" ? _modInfo.Privod : "...";
				// Generation, transmission and modification come from Modification only when it
				// exists and has a non-empty id.
				if (_modInfo.Modification != null && !_modInfo.Modification.IsEmptyId)
				{
					infoGeneration.Value = _modInfo.Modification.Generation != "" ? _modInfo.Modification.Generation : "...";
					infoTransmission.Value = _modInfo.Modification.Transmission != "" ? _modInfo.Modification.Transmission : "...";
					infoModification.Value = _modInfo.Modification.shortTitle;
				}
				else
				{
					infoGeneration.Value = "...";
					// Without a usable Modification, transmission falls back to the filter's
					// value; a null filter or empty transmission gives "...".
					infoTransmission.Value = string.IsNullOrEmpty(ModInfo.ModificationFilterValue?.Transmission) ? "..." : ModInfo.ModificationFilterValue?.Transmission;
					infoModification.Value = "...";
				}
			}
			else
            {
                infoModel.Value = "...";
                infoYear.Value = "...";
                infoComplectation.Value = "...";
                infoBody.Value = "...";
                infoEngine.Value = "...";
                infoGeneration.Value = "...";
                infoTransmission.Value = "...";
				infoPrivod.Value = "...";
				infoModification.Value = "...";
            }
        }
        #endregion
        #region Обработчики событий
        private void ctrlSpecInfo_Resize(object sender, EventArgs e)
        {
            // Fixed gap in pixels between the two columns. Width 738 gives panels (738 - 18) / 2 =
            // 360 wide, with the right column at x 378, which matches the designer layout.
            int middlePanelWidth = 18;
            int panelWidth = (Width - middlePanelWidth) / 2;

            // infoModification is not resized here; its Left|Right anchor stretches it across the
            // full width.
            infoPrivod.Width = panelWidth;
            infoTransmission.Width = panelWidth;
            infoComplectation.Width = panelWidth;

            infoEngine.Width = panelWidth;
            infoBody.Width = panelWidth;
            infoGeneration.Width = panelWidth;
            infoYear.Width = panelWidth;
            infoModel.Width = panelWidth;

            // The right column's x uses infoModel.Width, so it must come after that width is set
            // above.
            infoEngine.Location = new Point(infoModel.Width + middlePanelWidth, infoEngine.Location.Y);
            infoTransmission.Location = new Point(infoModel.Width + middlePanelWidth, infoTransmission.Location.Y);
            infoPrivod.Location = new Point(infoModel.Width + middlePanelWidth, infoPrivod.Location.Y);
            infoComplectation.Location = new Point(infoModel.Width + middlePanelWidth, infoComplectation.Location.Y);
        }
        #endregion

    }
}
