// Stands in for the game's server: the error codes it answers wrong input with (Id column of src/Resources/Tables/ErrorTable.csv).
namespace GameServer
{
    public static class Err
    {
        public const int BadAuthKey = 1, UnknownAccount = 2, BadPassword = 3, NameTaken = 4, NotEnoughMoney = 5,
            BadPhoneCode = 6, NotForSale = 9, SkinOwned = 10, SkinNotOwned = 11, PhoneUsed = 12, BadPhone = 13,
            PhotoNotFound = 14, UploadIncomplete = 15, PhotoLimit = 16, PhotoNotPassed = 17, BadExchangeCode = 18,
            Claimed = 19, SelfTarget = 20, NoGame = 21, EmptyText = 22, BadRequest = 1000, BadValue = 1001;
    }
}
