/*
 * Keeps one WinForms host form running a message loop on its own STA thread. Every call on
 * controls is routed through BeginInvoke with a 30 second limit, so a blocked loop raises a
 * TimeoutException that lists the open forms. Modal dialogs are handled by starting the call with
 * Begin, polling with WaitForForm and pressing a button with Press. Reflection helpers reach
 * private methods and fields anywhere in a type's base chain. The assembly attribute makes tests
 * run one after another, since they share this host and its state.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Modulus.Tests
{
    /// <summary>
    /// One UI thread for all tests: runs code on it, finds the forms it opens and touches controls
    /// the way the touch screen does (mouse down and up at a point).
    /// </summary>
    public static class UiHelper
    {
        /// <summary>
        /// Created by the first read of Host and then kept for the life of the process.
        /// </summary>
        private static Form host;

        static UiHelper()
        {
            // Mono's X input method support crashes now and then when several forms open on Xvfb
            Environment.SetEnvironmentVariable("MONO_WINFORMS_XIM_STYLE", "disabled");
        }

        public static Form Host
        {
            get
            {
                // The getter blocks on ready until the form's Load event fires on the new thread.
                // By then the form exists and its loop is running, so the BeginInvoke calls that
                // follow have a target.
                if (host == null)
                {
                    ManualResetEvent ready = new ManualResetEvent(false);
                    Thread thread = new Thread(delegate()
                    {
                        host = new Form();
                        host.ClientSize = new Size(640, 480);
                        host.Load += delegate { ready.Set(); };
                        Application.Run(host);
                    });
                    // WinForms needs a single-threaded apartment. As a background thread, it does
                    // not keep the test process alive once the tests end.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.IsBackground = true;
                    thread.Start();
                    ready.WaitOne();
                }
                return host;
            }
        }

        public static void Run(MethodInvoker action)
        {
            // Wraps the action in a function that returns null, so both overloads share the same
            // timeout path.
            Run<object>(delegate { action(); return null; });
        }

        /// <summary>Runs on the UI thread; fails instead of hanging when a dialog blocks the call.</summary>
        public static T Run<T>(Func<T> function)
        {
            return Run(Host, function);
        }

        /// <summary>Runs on the thread that owns the control (the program shows some dialogs from the instrument's threads).</summary>
        public static T Run<T>(Control owner, Func<T> function)
        {
            // BeginInvoke queues the function on the owner's thread. Waiting up to 30000 ms on the
            // wait handle turns a blocked thread into an exception; otherwise EndInvoke hands back
            // the function's result, cast to T.
            IAsyncResult call = owner.BeginInvoke(function);
            if (!call.AsyncWaitHandle.WaitOne(30000))
            {
                throw new TimeoutException("the UI thread is blocked; forms:" + OpenForms());
            }
            return (T)owner.EndInvoke(call);
        }

        public static string OpenForms()
        {
            // Each form adds a bracketed entry with its type name, the word hidden when it is not
            // visible, and, for a DialogFrm, its title and message, such as [DialogFrm Title:
            // Message]. The result is empty when no form is open.
            string forms = "";
            foreach (Form form in Application.OpenForms)
                forms += " [" + form.GetType().Name + (form.Visible ? " " : " hidden ") + (form is DialogFrm ? ((DialogFrm)form).DialogControl.Title + ": " + ((DialogFrm)form).DialogControl.Message : "") + "]";
            return forms;
        }

        /// <summary>Starts a call that shows a modal form; returns at once.</summary>
        public static IAsyncResult Begin(MethodInvoker action)
        {
            // Unlike Run, this does not wait. A call that enters a modal loop can therefore be
            // started while the test thread goes on to find and press the dialog.
            return Host.BeginInvoke(action);
        }

        public static Form WaitForForm(Predicate<Form> match)
        {
            // Polls up to 200 times with 50 ms pauses, about 10 seconds. Each pass checks the open
            // forms on the UI thread and returns the first visible one that matches.
            for (int i = 0; i < 200; i++)
            {
                Form found = Run(delegate
                {
                    foreach (Form form in Application.OpenForms)
                        if (form.Visible && match(form))
                            return form;
                    return (Form)null;
                });
                if (found != null)
                    return found;
                Thread.Sleep(50);
            }
            throw new TimeoutException("form did not open; forms:" + Run(delegate { return OpenForms(); }));
        }

        public static void Touch(Control control, int x, int y)
        {
            // Sends a left-button single click at (x, y), relative to the control. Down and up are
            // sent in one invoke on the control's own thread, calling the protected handlers
            // through reflection rather than the input queue.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            Run<object>(control, delegate
            {
                Call(control, "OnMouseDown", e);
                Call(control, "OnMouseUp", e);
                return null;
            });
        }

        public static void Touch(Control control)
        {
            // Touches the centre of the control, for example (50, 20) on a 100 by 40 control.
            Touch(control, control.Width / 2, control.Height / 2);
        }

        /// <summary>Touches a modal dialog's button until the dialog closes (under Mono a touch can land before its modal loop runs).</summary>
        public static void Press(Form dialog, string button)
        {
            // Touches the button at most 5 times, waiting after each touch up to 40 pauses of 50
            // ms, 2 seconds, for the dialog to hide or be disposed. It stops as soon as either
            // happens.
            for (int i = 0; i < 5 && !dialog.IsDisposed && dialog.Visible; i++)
            {
                Touch(Find<UIControls.PlainButton>(dialog, button));
                for (int j = 0; j < 40 && !dialog.IsDisposed && dialog.Visible; j++)
                    Thread.Sleep(50);
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Walks from the runtime type up through its base types with DeclaredOnly, so private
            // methods of a base class are found and the most derived declaration wins. The lookup
            // is by name alone, so overloads in one type make GetMethod throw
            // AmbiguousMatchException.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                    return info.Invoke(target, args);
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }

        public static object Field(object target, string name)
        {
            // Uses the same base-chain walk as Call and returns the value of the first field with
            // this name, starting from the most derived type.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                    return info.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static string FieldText(object target, string part)
        {
            // Returns the value of the first string field whose text contains part, treating a
            // null field as empty; it returns null when no field matches.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    if (field.FieldType == typeof(string) && ((string)field.GetValue(target) ?? "").Contains(part))
                        return (string)field.GetValue(target);
            return null;
        }

        /// <summary>Finds a button by its text among a control's children.</summary>
        public static T Find<T>(Control parent, string text) where T : Control
        {
            // Searches depth-first: each child is checked before its own children, and the first
            // match in that order is returned, or null when no control has exactly this text. An
            // empty text finds a button that has no label.
            foreach (Control child in parent.Controls)
            {
                if (child is T && child.Text == text)
                    return (T)child;
                T inner = Find<T>(child, text);
                if (inner != null)
                    return inner;
            }
            return null;
        }
    }
}
