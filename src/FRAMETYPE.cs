namespace FunShot
{
    /// <summary>
    /// 샷 결과에 나타날 프레임 종류
    /// </summary>
    public enum FRAMETYPE
    {
        /// <summary>
        /// LED 프레임
        /// </summary>
        SPOTLIGHT = 0
    }
}
