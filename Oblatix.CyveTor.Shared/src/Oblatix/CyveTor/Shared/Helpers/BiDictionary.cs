using System.Collections.Generic;

namespace Oblatix.CyveTor.Shared.Helpers
{
    /// <summary>
    /// A one-to-one map that can be looked up from either side.
    /// </summary>
    public class BiDictionary<TLeft, TRight>
    {
        private readonly Dictionary<TLeft, TRight> rightByLeft = new Dictionary<TLeft, TRight>();
        private readonly Dictionary<TRight, TLeft> leftByRight = new Dictionary<TRight, TLeft>();

        public void Add(TLeft left, TRight right)
        {
            rightByLeft.Add(left, right);
            leftByRight.Add(right, left);
        }

        public TLeft GetLeft(TRight right)
        {
            return leftByRight[right];
        }
    }
}
