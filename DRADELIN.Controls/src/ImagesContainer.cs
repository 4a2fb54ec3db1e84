/*
 * Hands out shared images read from the project's resource class, loading each one the first time
 * its property is read and keeping it in a private field for later reads. Every image property
 * reads the instance's disposed flag first and throws if it is set. Dispose sets that flag and
 * then disposes only the images that have already been loaded. The single instance is created on
 * the first read of Instance and is never replaced, so after Dispose every image property on it
 * throws.
 */
using System;

namespace DRADELIN.Controls
{
    /// <summary>
    /// Only Instance can obtain an object, because the constructor is private. Callers share the
    /// images, so a caller that disposes one leaves the cached field pointing at a disposed image
    /// that later reads still return.
    /// </summary>
    public class ImagesContainer : IDisposable
    {
        #region Instance
        /// <summary>
        /// Stays null until Instance is first read and is never reset, not even by Dispose.
        /// </summary>
        private static ImagesContainer _instance;

        /// <summary>
        /// The ?? operator builds the object only while the field is null, and the assignment
        /// stores it so every later read returns that same object.
        /// </summary>
        public static ImagesContainer Instance => _instance ?? (_instance = new ImagesContainer());
        #endregion

        #region Constructor
        /// <summary>
        /// Empty on purpose: no image is loaded here, so building the instance costs nothing until
        /// a property is read.
        /// </summary>
        private ImagesContainer()
        {

        }
        #endregion

        #region Images
        /// <summary>
        /// Each field is null until its property is first read; Dispose also uses null to tell
        /// which images were never loaded.
        /// </summary>
        private System.Drawing.Image _add;
        private System.Drawing.Image _call;
        private System.Drawing.Image _chat;
        private System.Drawing.Image _check;
        private System.Drawing.Image _dataIn;
        private System.Drawing.Image _dataOut;
        private System.Drawing.Image _del2;
        private System.Drawing.Image _edit;
        private System.Drawing.Image _up;
        private System.Drawing.Image _down;
        private System.Drawing.Image _left;
        private System.Drawing.Image _right;
        private System.Drawing.Image _open2;
        private System.Drawing.Image _save;
        private System.Drawing.Image _sms;
        private System.Drawing.Image _refresh;
        private System.Drawing.Image _print;
        private System.Drawing.Image _folderFilesAny;
        private System.Drawing.Image _folderFilesEmpty;
        private System.Drawing.Image _chatIconYellow;
        private System.Drawing.Image _chatIconRed;
        private System.Drawing.Image _chatIconGrey;

        /// <summary>
        /// Each image property below follows the same pattern as this one: check the flag, then
        /// return the cached image or load and cache it.
        /// </summary>
        public System.Drawing.Image Add
        {
            get
            {
                // Comes before the cache lookup, so after Dispose even an image that was already
                // loaded is never returned; the read throws ObjectDisposedException instead.
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                // On the first read _add is null, so the resource value is assigned and returned.
                // On later reads the stored object is returned and the resource is not read again.
                return (_add) ?? (_add = Properties.Resources.add);
            }
        }
        public System.Drawing.Image Call
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_call) ?? (_call = Properties.Resources.call);
            }
        }
        public System.Drawing.Image Chat
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_chat) ?? (_chat = Properties.Resources.chat);
            }
        }
        public System.Drawing.Image Check
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_check) ?? (_check = Properties.Resources.check);
            }
        }
        public System.Drawing.Image DataIn
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_dataIn) ?? (_dataIn = Properties.Resources.dataIn);
            }
        }
        public System.Drawing.Image DataOut
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_dataOut) ?? (_dataOut = Properties.Resources.dataOut);
            }
        }
        public System.Drawing.Image Del2
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_del2) ?? (_del2 = Properties.Resources.del2);
            }
        }
        public System.Drawing.Image Edit
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_edit) ?? (_edit = Properties.Resources.edit);
            }
        }
        public System.Drawing.Image Up
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_up) ?? (_up = Properties.Resources.up);
            }
        }
        public System.Drawing.Image Down
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_down) ?? (_down = Properties.Resources.down);
            }
        }
        public System.Drawing.Image Left
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_left) ?? (_left = Properties.Resources.left);
            }
        }
        public System.Drawing.Image Right
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_right) ?? (_right = Properties.Resources.right);
            }
        }
        public System.Drawing.Image Open2
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_open2) ?? (_open2 = Properties.Resources.open2);
            }
        }
        public System.Drawing.Image Save
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_save) ?? (_save = Properties.Resources.save);
            }
        }
        public System.Drawing.Image Sms
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_sms) ?? (_sms = Properties.Resources.sms);
            }
        }
        public System.Drawing.Image Refresh
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_refresh) ?? (_refresh = Properties.Resources.refresh);
            }
        }
        public System.Drawing.Image Print
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_print) ?? (_print = Properties.Resources.print);
            }
        }

        /// <summary>
        /// This property and FolderFilesEmpty, like the three chat-icon properties below, read a
        /// resource whose name differs from the property name. Renaming the resource means editing
        /// this line, not the property.
        /// </summary>
        public System.Drawing.Image FolderFilesAny
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_folderFilesAny) ?? (_folderFilesAny = Properties.Resources.folder_blue);
            }
        }

        public System.Drawing.Image FolderFilesEmpty
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_folderFilesEmpty) ?? (_folderFilesEmpty = Properties.Resources.folder_red);
            }
        }

        /// <summary>
        /// Three colour variants of one chat icon, each cached on its own, so loading one does not
        /// load the others.
        /// </summary>
        public System.Drawing.Image ChatIconYellow
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_chatIconYellow) ?? (_chatIconYellow = Properties.Resources.imgChatAllAcces_yellow);
            }
        }

        public System.Drawing.Image ChatIconRed
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_chatIconRed) ?? (_chatIconRed = Properties.Resources.imgChatAllAcces_red);
            }
        }

        public System.Drawing.Image ChatIconGrey
        {
            get
            {
                if (Disposed) throw new ObjectDisposedException(nameof(ImagesContainer));
                return (_chatIconGrey) ?? (_chatIconGrey = Properties.Resources.imgChatAllAcces_grey);
            }
        }
        #endregion

        #region dispose
        /// <summary>
        /// Set only by Dispose and never cleared, so once the instance is disposed it stays
        /// unusable for as long as the process runs.
        /// </summary>
        private bool Disposed { get; set; }

        /// <summary>
        /// Disposes only the images that have been loaded. The fields keep their references
        /// afterwards, and because the property checks throw first, those disposed images are never
        /// returned.
        /// </summary>
        public void Dispose()
        {
            // The flag is set before any image is disposed. A property read made after this line
            // throws instead of handing out an image that is about to be disposed.
            Disposed = true;
            // The ?. operator skips images whose property was never read, so disposing the
            // instance does not load any resource.
            _add?.Dispose();
            _call?.Dispose();
            _chat?.Dispose();
            _check?.Dispose();
            _dataIn?.Dispose();
            _dataOut?.Dispose();
            _del2?.Dispose();
            _edit?.Dispose();
            _up?.Dispose();
            _down?.Dispose();
            _left?.Dispose();
            _open2?.Dispose();
            _save?.Dispose();
            _sms?.Dispose();
            _right?.Dispose();
            _refresh?.Dispose();
            _print?.Dispose();
            _folderFilesAny?.Dispose();
            _folderFilesEmpty?.Dispose();
            _chatIconYellow?.Dispose();
            _chatIconRed?.Dispose();
            _chatIconGrey?.Dispose();
        }
        #endregion
    }
}
