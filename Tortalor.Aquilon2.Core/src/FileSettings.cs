/*
 * Holds the code, name and description of a file to upload as plain mutable properties with no
 * validation or behaviour.
 */
namespace Tortalor.Aquilon2.Core
{
	/// <summary>
	/// Settings of file uploading
	/// </summary>
	public class FileSettings
	{
		private string _fileName;
		private string _fileCode;				 // code of file 

		/// <summary>
		/// Description of uploading file
		/// </summary>
		private string _description;		

		public FileSettings()
		{ 
			
		}

		/// <summary>
		/// Stores arguments as given; the order is code, name, description, unlike the field order.
		/// </summary>
		public FileSettings(string fileCode, string fileName, string fileDescription)
		{
			_fileCode = fileCode;
			_fileName = fileName;
			_description = fileDescription;
		}


		/// <summary>
		/// Name of file
		/// </summary>
		public string FileName
		{
			get 
			{
				return _fileName;
			}
			set
			{
				_fileName = value;
			}
		}

		/// <summary>
		/// Proper code of file
		/// </summary>
		public string FileCode
		{
			get 
			{
				return _fileCode;
			}
			set
			{
				_fileCode = value;
			}
		}


		/// <summary>
		/// Description of uploading file
		/// </summary>
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}
	}
}
