namespace GameMessages
{
    /// <summary>
    /// Sent as (int) in login requests and stored by name in the account history.
    /// </summary>
    public enum PlatformID
    {
        Official,
        Tourist,
    }

    public enum Event
    {
        ERROR_QUIT,
        SWIPE_INPUT_TYPE,
        WITNESS,
        JOIN_ROOM,
        QUIT_GAME,
    }

    public enum FollowType
    {
        NONE,
        FOLLOW,
        FANS,
    }

    /// <summary>
    /// The value also indexes the sex state image.
    /// </summary>
    public enum Gender
    {
        Male,
        Female,
    }

    public enum PhotoReviewState
    {
        REVIEW_STATE_IN_PROGRESS,
        REVIEW_STATE_SUCCESSFUL,
        REVIEW_STATE_REJECTED,
    }

    public enum QuitGameType
    {
        LOBBY_QUIT_FOR_ESC_KEY,
        GAME_QUIT_FOR_ESC_KEY,
    }

    public enum RankType
    {
        Level,
    }

    public enum EnterState
    {
        ENTER_STATE_SOCIAL,
        ENTER_STATE_RANK,
    }

    /// <summary>
    /// What a phone verification code is asked for: the requests that carry one.
    /// </summary>
    public enum PhoneAuthCodeReason
    {
        Login,
        Bind,
        ResetPassword,
        ResetAccountName,
    }
}
