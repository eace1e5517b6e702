using System;
using PELVOVAN.CentralRepository;
using Xunit;

namespace PELVOVAN.Tests.Administration
{
    // The user page's entry rules: no data session is needed for these.
    public class UserViewModelTests
    {
        [Fact]
        public void NewUserIsRefusedUntilLogonNameGenderAndMatchingPasswordsAreGiven()
        {
            UserViewModel model = new UserViewModel();
            model.ResetUser();

            string notification;
            Assert.False(model.ValidateUser(out notification));
            // Messages are prepended: the gender message comes first.
            Assert.Equal("Please select a gender.Please enter a logon name.", notification);

            model.GetCurrentUser().LogonName = "jdoe";
            model.GetCurrentUser().Gender = UserGender.Female;
            model.SetPassword("secret");
            model.SetConfirmPassword("secrte");
            Assert.False(model.ValidateUser(out notification));
            Assert.Equal("The passwords do not match.", notification);

            model.SetConfirmPassword("secret");
            Assert.True(model.ValidateUser(out notification));
            Assert.Equal(string.Empty, notification);
        }

        [Fact]
        public void GenderNamesParseBackAndAnUnknownNameIsRefused()
        {
            foreach (string name in UserViewModel.GetGenderNames())
            {
                Assert.Equal(name, UserViewModel.ParseGender(name).ToString());
            }

            Assert.Throws<ArgumentException>(() => UserViewModel.ParseGender("male"));
        }
    }
}
