/// <summary>
/// ResetAllState calls ClearInstance on UserService, then on ReportingGroupRepository.
/// </summary>
public class ResettableService {
    public static void ResetAllState() {
        UserService.ClearInstance();
        ReportingGroupRepository.ClearInstance();
    }
}
