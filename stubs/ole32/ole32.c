/* Stand-in for the Windows COM runtime (ole32), which Linux does not have: CoCreateInstance only.
 * Mono creates a class by CLSID (Activator.CreateInstance of Type.GetTypeFromCLSID, as the support
 * tool's SpeechMikeDevice does) through CoCreateInstance, and a failing call there aborts the whole
 * Mono process instead of raising COMException. So no class is registered here, and every creation
 * hands back one object that answers no interface: the caller's cast to the class's type fails with
 * an ordinary exception, which the code handles as it handles an unregistered class on Windows.
 * .ci/run builds it into bin/ole32 and puts that folder on LD_LIBRARY_PATH. */
typedef struct Unknown { void **vtbl; } Unknown;

static int QueryInterface(Unknown *self, const void *iid, void **result) { *result = 0; return (int)0x80004002; /* E_NOINTERFACE */ }
static unsigned AddRef(Unknown *self) { return 1; }
static unsigned Release(Unknown *self) { return 1; }

static void *vtbl[] = { (void *)QueryInterface, (void *)AddRef, (void *)Release };
static Unknown unknown = { vtbl };

int CoCreateInstance(const void *clsid, void *outer, unsigned context, const void *iid, void **result)
{
    *result = &unknown;
    return 0;
}
