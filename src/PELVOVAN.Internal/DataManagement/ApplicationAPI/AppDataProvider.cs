/*
 * Base for providers that keep the client data site given at construction and expose it read-only
 * to subclasses.
 */
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
  internal abstract class AppDataProvider
  {
    private PELVOVANDataSite clientSite;


    public AppDataProvider(PELVOVANDataSite clientSite)
    {
      ClientSite = clientSite;
    }



    protected PELVOVANDataSite ClientSite
    {
      get
      {
        return clientSite;
      }
      private set
      {
        clientSite = value;
      }
    }
  }
}
