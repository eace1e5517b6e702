using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Text;
using PELVOVAN.Internal.Activation;
using Xunit;

namespace PELVOVAN.Tests.Activation
{
    public class ActivationCheckTests
    {
        [Fact]
        public void ForgedActivationRecordIsRejected()
        {
            // A record in the layout the validator reads, whose data the issuer never signed.
            string data = Convert.ToBase64String(Encoding.UTF8.GetBytes("<PELVOVANActivationData><maxAuthors>5000</maxAuthors></PELVOVANActivationData>"));
            string signature = Convert.ToBase64String(new byte[512]);
            string record = ResourceStrings.Get(-1792907502) + ResourceStrings.Get(-1792907456) + data + ResourceStrings.Get(-1792907414)
                + ResourceStrings.Get(-1792907370) + signature + ResourceStrings.Get(-1792907322);

            var validator = new LicenseValidator();
            Assert.ThrowsAny<Exception>(() => validator.ParseActivationData(record, false));
            Assert.Equal(LicenseValidator.ActivationErrorCode.ChecksumError, validator.LastErrorCode);

            // Activating with it is refused as a malformed activation.
            string logDetails;
            Assert.Throws<PELVOVANActivationInternalMalformedException>(() => new ActivationInternal1911().ActivationInternalActivate(out logDetails, record));
        }

        [Fact]
        public void GatedCallsRefuseWithoutActivation()
        {
            string file = Path.Combine(Path.GetTempPath(), "activation-" + Guid.NewGuid().ToString("N") + ".sdf");
            string connectionString = "Data Source=" + file;
            using (var engine = new SqlCeEngine(connectionString))
            {
                engine.CreateDatabase();
            }

            try
            {
                var activation = new ActivationInternal1911();
                // The central repository is reached through SqlClient; there is no server here.
                activation.ActivationInternalInit1911(connectionString, connectionString + ";Connect Timeout=1");

                string logDetails;
                Assert.Throws<PELVOVANActivationInternalGenericException>(() => activation.ActivationInternalIsAllowedFELogin(out logDetails));
                Assert.Throws<PELVOVANActivationInternalGenericException>(() => activation.ActivationInternalIsAllowedUserCreation(true));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
