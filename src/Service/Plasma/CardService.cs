using System;

namespace CALNELIA.Service.Plasma
{
    /// <summary>Plasma cards: who needs one, applications and their approval, hand-outs (the card area), and the
    /// archives a revisit sample can be made for (the revisit-sample pages). Each area adds its members in a
    /// partial file of its own.</summary>
    public partial interface ICardService
    {
    }

    public partial class CardService : ServiceBase, ICardService
    {
        public CardService(Guid userId) : base(userId) { }
    }
}
