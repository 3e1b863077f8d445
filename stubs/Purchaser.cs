// Stand-in for the billing service (in-app gold packs): there is no store here, so every purchase
// answers unpaid. Only a test's own call sets answerPaid; then the pack's gold goes to the wallet.
using UnityEngine;

namespace CompleteProject
{
    public class Purchaser : MonoBehaviour
    {
        public static Purchaser instance;
        public bool answerPaid;

        void Awake()
        {
            instance = this;
        }

        public void BuyConsumable_500() => Buy(500);
        public void BuyConsumable_1000() => Buy(1000);
        public void BuyConsumable_2000() => Buy(2000);
        public void BuyConsumable_5000() => Buy(5000);
        public void BuyConsumable_10000() => Buy(10000);

        void Buy(int gold)
        {
            if (answerPaid)
                PlayerWallet.instance.Receive(gold);
            else
                Debug.Log("Billing stand-in: " + gold + " gold not paid");
        }
    }
}
