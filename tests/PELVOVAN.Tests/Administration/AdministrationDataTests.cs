using System;
using System.IO;
using System.Reflection;
using PELVOVAN.Apps.Administration;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Tests.DataManagement;
using Xunit;
using TopicPackage = PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage;

namespace PELVOVAN.Tests.Administration
{
    /// <summary>
    /// The administrator's data session on a fresh SQL CE central database with one reporting
    /// group, "Radiology", made as the management API makes it once its package is installed.
    /// </summary>
    public sealed class AdministrationDataFixture : IDisposable
    {
        public AdministrationDataFixture()
        {
            CeDataSiteFixture.WriteConfiguration();
            ManagementDataAccess.Close();
            File.Delete(CeDataSiteFixture.DatabasePath);
            PELVOVAN.CentralRepository.User administrator;
            Assert.Equal(AuthenticationResult.Authenticated, CentralRepositoryFactory.OpenDataSession("ADMINISTRATOR", "ADMINISTRATOR", out administrator));

            PELVOVANDataSite site = ManagementDataAccess.ServerSite;
            var topic = new TopicPackage { ProductId = Guid.NewGuid(), Name = "Radiology topic", Language = SRLanguage.DE_DE, Version = "1" };
            using (site.CreateConnection("test"))
            {
                site.TopicPackageAdapter.InsertObject(topic, false);
            }
            CeDataSiteFixture.PushGermanConfiguration(site);
            ManagementDataAccess.ReportingGroupAdministration.CreateReportingGroup(new PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup("Radiology", "x-ray", topic));
            Group = ManagementDataAccess.ReportingGroupAdministration.GetReportingGroup("Radiology");
            UserId = ManagementDataAccess.UserAdministration.GetUser("ADMINISTRATOR").Id;
            ReportingGroupRepository.ClearInstance();
        }

        internal PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup Group { get; private set; }

        internal long UserId { get; private set; }

        public void Dispose()
        {
            ReportingGroupRepository.ClearInstance();
            CentralRepositoryFactory.CloseDataSession();
            File.Delete(CeDataSiteFixture.DatabasePath);
        }
    }

    public class AdministrationDataTests : IClassFixture<AdministrationDataFixture>
    {
        private readonly AdministrationDataFixture fixture;

        public AdministrationDataTests(AdministrationDataFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ReportingGroupRepositoryFindsTheGroupsByNameAndId()
        {
            // LoadGroups names WPF's MessageBoxImage in its error branch, so Mono cannot compile
            // it: the repository is filled here as it fills itself.
            var repository = (ReportingGroupRepository)Activator.CreateInstance(typeof(ReportingGroupRepository), true);
            typeof(ReportingGroupRepository).GetField("groups", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(repository, CentralRepositoryFactory.ReportingGroupAdministration.GetReportingGroups());
            typeof(ReportingGroupRepository).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, repository);

            Assert.Equal(new[] { "Radiology" }, ReportingGroupRepository.GetInstance().GetGroupNames());
            PELVOVAN.CentralRepository.ReportingGroup group = repository.FindByName("Radiology");
            Assert.Equal("x-ray", group.Description);
            Assert.Same(group, repository.FindById(group.GetGuid()));
            // Names match exactly.
            Assert.Null(repository.FindByName("radiology"));
            Assert.Null(repository.FindById(Guid.NewGuid()));
        }

        [Fact]
        public void AnUnknownLogonNameLoadsNoUserAndItsCreationIsRefusedByTheActivationCheck()
        {
            // UserDetailsviewControl.UpdateFromUI: no stored user under the entered name, so a new
            // one is filled, which SaveNewUser hands to UserService.AddUser.
            var model = new UserViewModel();
            model.SetUserName("newcomer");
            Assert.False(model.LoadUser());
            model.SetUserName(UserViewModel.GetEmptyValue());
            Assert.False(model.LoadUser());

            var user = new PELVOVAN.CentralRepository.User { LogonName = "newcomer", Gender = UserGender.Female };
            Exception refusal = Assert.ThrowsAny<Exception>(() => UserService.GetInstance().AddUser(user, "secret"));
            Assert.Equal("PELVOVAN.Internal.Activation", refusal.InnerException.GetType().Namespace);
            Assert.Null(UserService.GetInstance().GetUser("newcomer"));
        }

        [Fact]
        public void AdaptationStoreShowsEachJobWithItsUserAndReportingGroupNames()
        {
            PELVOVANDataSite site = ManagementDataAccess.ServerSite;
            var job = new AcousticAdaptationJob { UserId = fixture.UserId, ReportingGroupId = fixture.Group.Id, SpeechDocumentId = Guid.NewGuid(), Language = SRLanguage.DE_DE, CollectData = true, SubmitDate = DateTime.UtcNow, LastStatusChange = DateTime.UtcNow, IsValid = true };
            var groupJob = new ReportingGroupAdaptationJob { UserId = fixture.UserId, ReportingGroupId = fixture.Group.Id, SpeechDocumentId = Guid.NewGuid(), Language = SRLanguage.DE_DE, CollectData = true, SubmitDate = DateTime.UtcNow, LastStatusChange = DateTime.UtcNow, IsValid = true };
            using (site.CreateConnection("test"))
            {
                site.AcousticAdaptationAdapter.InsertObject(job, false);
                site.ReportingGroupAdaptationAdapter.InsertObject(groupJob, false);
            }

            var entries = AdaptationManager.GetAdaptationStoreObjects();
            Assert.Equal(2, entries.Count);
            AdaptationManager.AdaptationStoreObject entry = entries[0];
            Assert.Equal(job.SpeechDocumentId, entry.SpeechDocumentId);
            Assert.Equal("ADMINISTRATOR", entry.User);
            Assert.Equal("Radiology", entry.ReportingGroup);
            Assert.Equal(ProfileType.AcousticAdaptation, entry.Type);
            Assert.Equal(JobStatus.Pending, entry.Status);
            Assert.True(entry.DataCollection);
            Assert.Equal(groupJob.SpeechDocumentId, entries[1].SpeechDocumentId);
            Assert.Equal(ProfileType.ReportingGroupAdaptation, entries[1].Type);
            Assert.True(entries[1].DataCollection);
        }
    }
}
