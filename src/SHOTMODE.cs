namespace FunShot
{
    /// <summary>
    /// 샷 종류
    /// </summary>
    public enum SHOTMODE
    {
        /// <summary>
        /// 모드 선택 이전의 기본 모드.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// 싱글샷 모드
        /// </summary>
        SINGLESHOT,

        /// <summary>
        /// 멀티샷 모드
        /// </summary>
        MULTISHOT
    }
}
