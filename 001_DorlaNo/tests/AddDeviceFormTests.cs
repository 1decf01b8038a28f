/*
 * Tests AddDeviceForm by showing it modally, then typing and clicking from its Shown event, and
 * checking the dialog result, the built URI, and the title and fields each constructor sets.
 * Controls are looked up by name among the form's direct children, so renaming a control or moving
 * it into a container breaks these tests.
 */
using System;
using System.Windows.Forms;
using Xunit;

// One form at a time: WinForms under Mono is not meant to be driven from parallel threads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorlaNo.Tests
{
    public class AddDeviceFormTests
    {
        // Shows the form modally and, once it is on screen, does what the user would do.
        private static DialogResult ShowDialogAndDo(Form form, Action<Form> userActions)
        {
            // The actions run inside ShowDialog's modal loop, so they must close the form or
            // ShowDialog never returns.
            form.Shown += (s, e) => userActions(form);
            return form.ShowDialog();
        }

        /// <summary>
        /// If no direct child has this name, the indexer yields null and the test fails with a
        /// NullReferenceException.
        /// </summary>
        private static void Type(Form form, string textBox, string text) => form.Controls[textBox].Text = text;

        private static void Click(Form form, string button) => ((Button)form.Controls[button]).PerformClick();

        /// <summary>
        /// A bare host gets https, an http scheme becomes https, and the name is percent-encoded. A
        /// space becomes %20, and &amp; becomes %26 so it cannot start another query parameter.
        /// </summary>
        [Theory]
        [InlineData("device.local", "Hall", "https://device.local/?name=Hall&conntype=manual")]
        [InlineData("http://192.0.2.10", "Front Door", "https://192.0.2.10/?name=Front%20Door&conntype=manual")]
        [InlineData("https://device.local/", "A&B", "https://device.local/?name=A%26B&conntype=manual")]
        public void Ok_WithBothFields_ReturnsOkAndUri(string addr, string name, string expectedUri)
        {
            using (AddDeviceForm form = new AddDeviceForm())
            {
                DialogResult result = ShowDialogAndDo(form, f =>
                {
                    Type(f, "addrTextBox", addr);
                    Type(f, "nameTextBox", name);
                    Click(f, "okbutton");
                });

                Assert.Equal(DialogResult.OK, result);
                // OriginalString is compared so that the exact text the form built is checked, not
                // a normalized form of it.
                Assert.Equal(expectedUri, form.Uri.OriginalString);
            }
        }

        [Fact]
        public void Cancel_ReturnsCancel()
        {
            using (AddDeviceForm form = new AddDeviceForm())
            {
                Assert.Equal(DialogResult.Cancel, ShowDialogAndDo(form, f => Click(f, "cancelbutton")));
            }
        }

        [Fact]
        public void EditConstructor_PrefillsFieldsAndTitle()
        {
            using (AddDeviceForm form = new AddDeviceForm("device.local", "Hall"))
            {
                Assert.Equal("Edit Device", form.Text);
                Assert.Equal("device.local", form.Controls["addrTextBox"].Text);
                Assert.Equal("Hall", form.Controls["nameTextBox"].Text);
            }
        }

        /// <summary>
        /// Edit mode needs both values non-empty; if either is empty, the title stays as for adding
        /// and both fields start empty.
        /// </summary>
        [Theory]
        [InlineData("", "Hall")]
        [InlineData("device.local", "")]
        public void EditConstructor_WithAnEmptyValue_StaysInAddMode(string addr, string name)
        {
            using (AddDeviceForm form = new AddDeviceForm(addr, name))
            {
                Assert.Equal("Add New Device", form.Text);
                Assert.Equal("", form.Controls["addrTextBox"].Text);
                Assert.Equal("", form.Controls["nameTextBox"].Text);
            }
        }
    }
}
