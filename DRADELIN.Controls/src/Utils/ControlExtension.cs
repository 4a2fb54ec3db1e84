using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading.Tasks;


namespace DRADELIN.Controls.Utils
{
    /// <summary>
    /// Расширения для контролов (В данном классе расширения по обработки многопоточности и расширения для быстрого получения элементов)
    /// (Методы Дата:23.09.24 - из предыдущей версии библиотеки Дата:03.09.25 - текущая версия)
    /// </summary>
    public static class ControlExtension
    {
        /// <summary>
        /// Выполнение (Task) действия (action) в многопоточном режиме ассинхронно
        /// </summary>
        /// <param name="instance">Экземпляр элемента Control, которому будет адресовано действие (при закрытии формы можно не ловить эксепшен)</param>
        /// <param name="action">Действие, которое будет выполнено</param>
        /// <returns>преобразовывает вызов BeginInvoke и EndInvoke из Control в метод Task</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static async Task<object> InvokeAsync(this Control instance, Action action)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // BeginInvoke queues the action on the control's UI thread and throws if the control's
            // handle was never created. FromAsync completes when EndInvoke returns, and an
            // exception from the action resurfaces at the await. For an Action the object result
            // is null.
            var call = instance.BeginInvoke(action);
            return await Task.Factory.FromAsync<object>(call, instance.EndInvoke);
        }

        /// <summary>
        /// Выполнение действия (action) в многопоточном режиме синхронно
        /// </summary>
        /// <param name="instance">Экземпляр элемента Control, которому будет адресовано действие (при закрытии формы возникнет Exception)</param>
        /// <param name="action">Действие, которое будет выполнено</param>
        /// <returns>площадка для передачи кода в многопоточный режим</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static object InvokeSync(this Control instance, Action action)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The caller blocks until the UI thread has run the action. If the UI thread is itself
            // waiting on the caller, neither proceeds.
            return instance.Invoke(action);
        }

        /// <summary>
        /// изначальный метод, созданный для быстрого получения потомков элемента 
        /// </summary>
        /// <param name="instance">экземпляр искомого контрола</param>
        /// <returns>Коллекция контролов, потомков искомого элемента</returns>
        public static IEnumerable<Control> GetChildren(this Control instance)
        {
            // A null control yields an empty sequence.
            if (instance == null) yield break;

            // The control itself comes first, followed by its descendants in depth-first
            // pre-order. The walk is lazy, so it reads Controls only while the caller enumerates.
            yield return instance;
            var children = instance.Controls;
            if (children == null) yield break;
            foreach (Control child in children)
            {
                foreach (var subChild in GetChildren(child))
                {
                    yield return subChild;
                }
            }
        }

        /// <summary>
        /// Расширение метода по получению всех контролов потомков, но только определенного типа T
        /// </summary>
        /// <param name="instance">экземпляр искомого контрола</param>
        /// <typeparam name="T">тип контрола, потомков искомого элемента</typeparam>
        /// <returns>Коллекция контролов потомков искомого типа</returns>
        public static IEnumerable<T> GetChildren<T>(this Control instance) =>
            GetChildren(instance).OfType<T>();

        /// <summary>
        /// расширение метода получение от искомого контрола его родителей
        /// </summary>
        /// <param name="instance">экземпляр искомого контрола</param>
        /// <returns>Коллекция контролов родителей искомого контрола</returns>
        public static IEnumerable<Control> GetParents(this Control instance)
        {
            // The sequence starts with the control itself and climbs through Parent. A null
            // control yields nothing.
            Control temp = instance;
            while (temp != null)
            {
                yield return temp;
                temp = temp.Parent;
            }
        }


        /// <summary>
        /// Метод безопасной очистки контрола, а именно безопасное удаление всех потомков из него, в том числе загруженных 
        /// </summary>
        /// <param name="instance"></param>
        public static void SafeClearControl(this Control instance)
        {
            if (instance != null)
            {
                // The list is copied before Clear, because Clear empties the collection and
                // disposing a child removes it from its parent. Only direct children are listed,
                // and each child's Dispose handles its own descendants.
                var disposables = instance.Controls.OfType<IDisposable>().ToList();

                // Children are removed before disposal so none is destroyed while still hosted.
                instance.Controls.Clear();

                foreach (var item in disposables)
                {
                    item.Dispose();
                }
            }
        }

        #region Условные WINAPI (Перенесены из старой версии библиотеки Дата:20.02.25)

        /// <summary>
        /// The WM_SETREDRAW message: wParam 0 stops redrawing and 1 allows it again.
        /// </summary>
        private const int WM_SETREDRAW = 11;

        [DllImport("user32.dll", EntryPoint = "SendMessageA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        ///За приостановку отрисовки отвечает апи-шный метод WM_SETREDRAW = 11. 
        ///его можно вызвать из контрола таргетного и передать ему значение False.
        ///после изменения контрола надо вызвать парный метод с значением True.
        /// </summary>
        /// <param name="target">Template</param>
        public static void SuspendDrawing(this Control target)
        {
            if (target == null) return;
            // Without a handle there is no window to message, and reading Handle would create one.
            // Calls must be paired with ResumeDrawing, or the control stays frozen.
            if (!target.IsHandleCreated || target.IsDisposed || target.Disposing) return;
            //ВАЖНО: Здесь смысла использовать Invoke нет! Проверок выше более чем достаточно.

            SendMessage(target.Handle, WM_SETREDRAW, 0, 0);
        }

        /// <summary>
        /// Отменяет Suspend; Автоматически обновляет Control.
        /// </summary>
        /// <param name="target">Template</param>
        public static void ResumeDrawing(this Control target)
        {
            // This overload always refreshes after re-enabling drawing.
            ResumeDrawing(target, true);
        }

        /// <summary>
        /// Отменяет Suspend; Выборочно обновляет Control.
        /// </summary>
        /// <param name="target">Template</param>
        /// <param name="redraw">True - дополнительно обновляет Control.</param>
        public static void ResumeDrawing(this Control target, bool redraw)
        {
            if (target == null) return;
            if (!target.IsHandleCreated || target.IsDisposed || target.Disposing) return;
            //ВАЖНО: Здесь смысла использовать Invoke нет! Проверок выше более чем достаточно.

            SendMessage(target.Handle, WM_SETREDRAW, 1, 0);

            // Pass false when the caller invalidates the control itself. Otherwise stale pixels
            // remain until something repaints.
            if (redraw)
            {
                target.Refresh();
            }
        }

        #endregion
    }
}
