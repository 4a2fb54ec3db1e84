/*
 * Shows a modal message window with a warning, success or error icon, or a list of failed required
 * validation fields. Each static Show method builds a new form, sets the icon and PrimaryInfo,
 * optionally reveals the link panel through AddInfoPanelWithUrl, sets DetailsInfo and then calls
 * ShowDialog. Setting DetailsInfo decides whether the details button appears. btnMore_Click then
 * switches the text box between the primary and the details text, tracking which one is shown in
 * _viewDetailed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRADELIN.Controls.Properties;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Controls.Forms
{
	public partial class frmMessage : Form
	{
		private string _primaryInfo = "";
		private string _detailsInfo = "";
		private bool _viewDetailed;

		public frmMessage()
		{
			InitializeComponent();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		// Основная информация о сообщении
		public string PrimaryInfo
		{
			set
			{
				_primaryInfo = value;
				TextControl.Text = _primaryInfo;
			}
			get => _primaryInfo;
		}

		// Подробная информация о сообщении 
		public string DetailsInfo
		{
			set
			{
				_detailsInfo = value;
				// The details button appears only when there is details text, so empty or null
				// details keep it hidden.
				btnMore.Visible = !string.IsNullOrEmpty(_detailsInfo);
			}
			get => _detailsInfo;
		}

		// Диалог предупреждения
		public static void ShowWarning(string message, string warningDetails = "", string url = null)
		{
			// An empty or null message shows no dialog at all, whereas ShowError falls back to a
			// default text.
			if (!string.IsNullOrEmpty(message))
			{
				frmMessage messForm = new frmMessage
				{
					Text = "Системное сообщение",
					pictureBox1 = {Image = Resources.warning_icon},
					PrimaryInfo = message
				};
				if (!string.IsNullOrEmpty(url))
				{
					messForm.AddInfoPanelWithUrl("Смотрите подробнее:", url);
				}

				messForm.DetailsInfo = warningDetails;

				messForm.ShowDialog();
			}
		}

		// Диалог с сообщением
		public static void ShowSuccess(string message, string successDetails = "")
		{
			if (!string.IsNullOrEmpty(message))
			{
				frmMessage messForm = new frmMessage
				{
					Text = "Системное сообщение",
					pictureBox1 = {Image = Resources.success_icon},
					PrimaryInfo = message,
					DetailsInfo = successDetails
				};
				messForm.ShowDialog();
			}
		}

        // Вывод диалога с ошибкой
        public static void ShowError(string errorText, string errorDetails, string url = null)
        {
	        frmMessage messForm = new frmMessage
	        {
		        Text = "Системная ошибка",
		        pictureBox1 =
		        {
			        Image = Resources.error_icon
		        }
	        };
	        if (!string.IsNullOrEmpty(errorText))
	        {
		        messForm.PrimaryInfo = errorText;
            }
			else
			{
				messForm.PrimaryInfo = "В процессе выполнения операции произошли непредвиденные ошибки";
            }

	        if (!string.IsNullOrEmpty(url))
	        {
		        messForm.AddInfoPanelWithUrl("Как решить проблему:", url);
	        }

	        messForm.DetailsInfo = errorDetails;

	        messForm.ShowDialog();

        }

        // Вывод диалога с ошибкой
		public static void ShowError(Exception ex, string url = null)
		{
			string text = "";
			string details = "";
			// With a null exception both strings stay empty, so the default error text is shown
			// and the details button stays hidden.
			if (ex != null)
			{
				text = ex.Message;
                details = ex.StackTrace;
			}

			if (string.IsNullOrEmpty(url))
			{
				ShowError(text, details);
			} else {
				ShowError(text, details, url);
            }
		}

        // Вывод диалога с ошибкой
		public static void ShowError(Exception ex, Dictionary<string, FieldValidResult> validationResults)
		{
			// Without results this falls back to the exception-only dialog, where ex may also be
			// null.
			if (validationResults == null)
			{
				ShowError(ex);
				return;
			}
			frmMessage messForm = new frmMessage{Text = ex != null ? ex.Message : ""};

            List<FieldValidResult> list = validationResults.Values.ToList();
			messForm.pictureBox1.Visible = false;
			messForm.TextControl.Visible = false;
			messForm.pnlValidation.Visible = true;
			// Panels are docked to the top, and the last one added ends up topmost, so reversing
			// first shows them in the dictionary's enumeration order.
			list.Reverse();

			// Only required fields whose state is not OK get a panel; if none match, the
			// validation area stays empty.
			foreach (FieldValidResult item in list.Where(x => x.IsRequired && x.State != FieldValidStates.OK))
			{
				AddValidationPanel(messForm, item);
			}
            messForm.ShowDialog();
		}

		private void AddInfoPanelWithUrl(string title, string url)
		{
			infoErrorUrl.Visible = true;
			infoErrorUrl.Title = title;
			infoErrorUrl.Tag = url;
			// Grows the form by the link panel's height plus an 8-pixel gap; a second call would
			// grow it again.
			Height += infoErrorUrl.Height + 8;
		}

		private void infoErrorUrl_ValueChanged(object sender, EventArgs e)
		{
			// The URL is carried in the panel's Tag and is opened by the shell with its default
			// handler.
			if (!string.IsNullOrEmpty(infoErrorUrl.Tag.ToString()))
			{
				Process.Start(infoErrorUrl.Tag.ToString());
			}
		}

		private void btnMore_Click(object sender, EventArgs e)
		{
			if (!_viewDetailed)
			{
				// Empty details leave the view unchanged and keep _viewDetailed false.
				if (DetailsInfo != "")
				{
					_viewDetailed = true;
					TextControl.Text = DetailsInfo;
				}
			}
			else
			{
				_viewDetailed = false;
				TextControl.Text = PrimaryInfo;
			}
		}

		private static void AddValidationPanel(frmMessage form, FieldValidResult field)
		{
			ctrlValidationPanel panel = new ctrlValidationPanel(field);
			form.pnlValidation.Controls.Add(panel);
			panel.Dock = DockStyle.Top;
			// Once there are more than five panels, the area stops auto-sizing and ends 10 pixels
			// above the close button, scrolling the rest; with the designer layout that is 187 −
			// 16 − 10 = 161 pixels.
			if (form.pnlValidation.Controls.Count > 5)
			{
				int y = form.btnClose.Location.Y - form.pnlValidation.Location.Y - 10;
				form.pnlValidation.AutoSize = false;
				form.pnlValidation.Height = y;
				form.pnlValidation.AutoScroll = true;
			}
		}
	}
}
