namespace Service
{
    /// <summary>
    /// DZService1 경로에 등록되는 서비스. 계약은 이 프로젝트에 포함되어 있지 않다.
    /// </summary>
    public class DZService
    {
    }
}
