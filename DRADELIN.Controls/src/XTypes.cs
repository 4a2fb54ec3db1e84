using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;


namespace DRADELIN.Controls
{
    public class XTypes
    {
        public class ValueChangedArgs : EventArgs
        {
            public string NewValue = "";
            public ValueChangedArgs(string newValue)
            {
                NewValue = newValue;
            }
        }

        //функции работы с изображениями

        /// <summary>
        /// Функции работы с изображениями для уменьшения их веса/размера
        /// </summary>
        public class ImageQuality
        {
            /// <summary>
            /// Returns the installed codec whose format id matches the requested format. Returns
            /// null when none matches, and the caller then skips the save.
            /// </summary>
            protected static ImageCodecInfo GetEncoder(ImageFormat format)
            {
                foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageDecoders())
                {
                    if (codec.FormatID == format.Guid)
                    {
                        return codec;
                    }
                }
                return null;
            }

            /// <summary>
            /// Получение файла с ухудшением качества и уменьшением его размера
            /// </summary>
            /// <param name="originalFileName">Полное имя оригинального файла</param>
            /// <param name="bufferFolder">Папка для записи нового файла</param>
            /// <returns>Полное имя нового файла в случае успеха и пустую строку - в случае ошибки</returns>
            public static string RejectQuality(string originalFileName, string bufferFolder)
            {
                string result = "";
                FileInfo fi = new FileInfo(originalFileName);

                if (fi.Exists == true)
                {
                    // The output keeps the source file name inside bufferFolder. Every failure
                    // path below resets result to an empty string, which is the caller's only
                    // error signal.
                    result = bufferFolder + "\\" + fi.Name;
                    try
                    {
                        string ext = fi.Extension.ToLower();
                        // Bmp only marks an extension other than .jpg, .jpeg or .png. Only the
                        // JPEG and PNG branches reach the encoder.
                        ImageFormat imageFormat = ImageFormat.Bmp;
                        if (ext == ".jpg" || ext == ".jpeg")
                        {
                            imageFormat = ImageFormat.Jpeg;
                        }
                        else if (ext == ".png")
                        {
                            imageFormat = ImageFormat.Png;
                        }

                        if (imageFormat == ImageFormat.Png || imageFormat == ImageFormat.Jpeg)
                        {
                            ImageCodecInfo info = GetEncoder(imageFormat);

                            if (info != null)
                            {
                                var myEncoder = System.Drawing.Imaging.Encoder.Quality;
                                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                                // Quality is on a 0–100 scale, so 50 halves it. PNG is lossless,
                                // so the size reduction comes mainly from JPEG output.
                                EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 50L);
                                myEncoderParameters.Param[0] = myEncoderParameter;

                                //создание файла
                                using (Bitmap bitmap = new Bitmap(originalFileName))
                                {
                                    bitmap.Save(result, info, myEncoderParameters);
                                }

                                //проверка что файл успешно создался
                                if (File.Exists(result) == false)
                                {
                                    result = "";
                                }
                            }
                            else
                            {
                                result = "";
                            }
                        }
                        else
                        {
                            result = "";
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                        result = "";
                    }
                }
                // A missing source file also returns an empty string.
                return result;
            }
        }

        /// <summary>
        /// Универсальный обработчик событий от мыши и клавиатуры
        /// </summary>
        public class GlobalUserEventHandler : IMessageFilter
        {
            /// <summary>
            /// Only a left-button press and a key press raise the event. Right clicks, wheel and
            /// mouse moves are ignored.
            /// </summary>
            private const int WM_LBUTTONDOWN = 0x201;
            private const int WM_KEYDOWN = 0x100;

            //событие
            public event GlobalUserEvent TheUserEventCalled;


            /// <summary>
            /// Часть метода из сдушаемого протокола (IMessageFilter) используется для добавлении идиректории обработки сообщений о
            /// действиях пользователя. При наступлении одного из двух устанвленных событий (щелчок мышью, нажатие на клавишу клавиатуры)
            /// будет проиходит вызов метода
            /// </summary>
            /// <param name="m">Параметры сообщения</param>
            /// <returns></returns>
            public bool PreFilterMessage(ref Message m)
            {
                //выбор кейса, для обработки
                if (m.Msg == WM_LBUTTONDOWN || m.Msg == WM_KEYDOWN)
                {
                    // вывод события
                    if (TheUserEventCalled != null)
                    {
                        // This runs on the UI thread for every matching message in the message
                        // loop, so handlers must stay short.
                        TheUserEventCalled();
                    }
                }
                // Returning false lets every message continue to its control, so the filter only
                // observes. It receives nothing until registered with
                // Application.AddMessageFilter.
                return false;
            }
        }

        /// <summary>
        /// Объект, которые может возвращать процесс выполнения действия (виртуальная прогресс-бара)
        /// </summary>
        public interface EndActionInterface
        {
            //Свойство, которое отображает внутренний статус действия
            bool ActionFinished { get; set; }

            //Свойство, которое отображает текст ошибки (если была)
            string LoadingError { get; set; }
        }




        /// <summary>
        /// Делегат для обработаки события действия компьютера
        /// </summary>
        public delegate void GlobalUserEvent();

        /// <summary>
        /// Each value is a power of two so sides can be combined as flags, e.g. Bottom | Top = 5.
        /// </summary>
        public enum BorderTypes
        {
            None = 0,
            Bottom = 1,
            Left = 2,
            Top = 4,
            Right = 8,
            Middle = 16
        }

    }
}
