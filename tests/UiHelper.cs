using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Modulus.Tests
{
    /// <summary>
    /// Runs a modal piece of the program on its own UI thread and finds the form it opens.
    /// </summary>
    public static class UiHelper
    {
        public static Thread StartUi(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        public static Form WaitForForm(Predicate<Form> match)
        {
            for (int i = 0; i < 200; i++)
            {
                foreach (Form form in Application.OpenForms)
                    if (form.Visible && match(form))
                        return form;
                Thread.Sleep(50);
            }
            throw new TimeoutException("form did not open");
        }

        public static string FieldText(object target, string part)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    if (field.FieldType == typeof(string) && ((string)field.GetValue(target) ?? "").Contains(part))
                        return (string)field.GetValue(target);
            return null;
        }
    }
}
