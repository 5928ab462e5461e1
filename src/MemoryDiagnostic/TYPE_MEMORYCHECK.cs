namespace MemoryDiagnostic
{
    /// <summary>
    /// 메모리 체크 타입
    /// </summary>
    public enum TYPE_MEMORYCHECK
    {
        /// <summary>
        /// 타임 인터럽터로 데이터컨텍스트와 한 번 실행
        /// </summary>
        TYPE_INTERVAL_DC, 

        /// <summary>
        /// 타임 인터럽터로 XML루트 엘리먼트와 한 번 실행
        /// </summary>
        TYPE_INTERVAL_XML, 

        /// <summary>
        /// 데이타컨텍스트와 페이지 로드시 한 번 실행
        /// </summary>
        TYPE_PAGELOAD_DC, 

        /// <summary>
        /// XML루트 엘리먼트와 페이지 로드시 한 번 실행
        /// </summary>
        TYPE_PAGELOAD_XML
    };
}
