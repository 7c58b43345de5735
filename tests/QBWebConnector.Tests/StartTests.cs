using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace QBWebConnector.Tests
{
    /// <summary>
    /// Job 1: the start, and the master key that guards stored passwords.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartBuildsTheFormInitialisesTheRegistryAndShowsTheEmptyList()
        {
            Support.FreshRegistry();
            QBWebConnector form = Support.NewForm();
            try
            {
                Assert.Equal("1.5", Support.AppValue("Version", false, "ProductVersion"));
                using (RegistryKey key = Support.ProductKey())
                {
                    Assert.NotNull(key.OpenSubKey("Scheduler"));
                    Assert.Equal("True", key.GetValue("NotifyWindowOn").ToString());
                }
                Support.Ui(() =>
                {
                    Assert.Equal("QuickBooks Web Connector 1.5", form.Text);
                    Assert.StartsWith("No application currently registered", Support.Field<Label>(form, "lblNoApp").Text);
                    Assert.True(Support.Field<PictureBox>(form, "picBox").Visible);
                    Assert.False(Support.Grid(form).Visible);
                });
            }
            finally
            {
                Support.Close(form);
            }
        }

        [Fact]
        public void APasswordStoredUnderTheMasterKeyReadsBackWithItAndNotWithAnother()
        {
            Support.FreshRegistry();
            Support.ProductKey().CreateSubKey("App").Close();
            Support.Ui(() =>
            {
                PasswordManager manager = new PasswordManager("QBWebConnector", "1.5");
                manager.masterKey = "mykey***";
                using (new Dialogs("Yes"))
                {
                    Assert.True(manager.setPassword("App", "secret"));
                }
                Assert.NotEqual("secret", Support.AppValue("App", false, "Password"));
                Assert.Equal("secret", new PasswordManager("QBWebConnector", "1.5") { masterKey = "mykey***" }.getPassword("App", false));
                Assert.NotEqual("secret", new PasswordManager("QBWebConnector", "1.5") { masterKey = "other***" }.getPassword("App", false));
            });
        }
    }
}
