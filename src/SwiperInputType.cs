/// <summary>
/// Steering input; the value indexes SwipeController.m_Configs.
/// </summary>
public enum SwiperInputType
{
    Arrow,
    Swiper,
}
