using DRADELIN.Base.WPF.Converters;
using GlmNet;
using Telerik.Windows.Documents.Common.Model;
using UI.Media.Effects;
using DRADELIN.Base;
using DRADELIN.Base.Common.Formats;
using DRADELIN.Base.FinMonitoring;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Settings;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.WPF.Utils;
using XL.Background.Services;
using DRADELIN.Common.Contracts;
using DRADELIN.Common.Dictionaries;
using DRADELIN.Controls.Controls.UpdatableSourceControl;
using DRADELIN.Controls.DynamicForm;
using DRADELIN.Controls.DynamicForm.Fields;
using DRADELIN.Controls.DynamicForm.LocalProviders;
using DRADELIN.Controls.ExcelGrid.ExcelGridRow;
using DRADELIN.Controls.ExcelGrid.GridVisualization.Templates;
using DRADELIN.Controls.ExcelGrig;
using LANBEREX.Fields;
using System.Windows.Controls;
using Autofac;
using DRADELIN.Base.UserActions;

namespace DRADELIN.Common.Tarifs
{
    /// <summary>
    /// Stored as integers, so existing values must keep their numbers when entries are added.
    /// </summary>
    public enum ClosedPayTypes
    {
        PeriodPay = 0, DaylyPay = 1, MinPay = 2, ZeroPay = 3,
    }
}
