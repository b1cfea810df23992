/*
 * Turns witness word messages with wordID 0 into per-sender flower counters, kept in m_Flowers in
 * arrival order and in flowerDict by sender id. A repeat sender adds to its existing counter. A
 * new sender gets a fresh counter at count 1, after the oldest counter is evicted if m_ListCount
 * are already present. New counters stay hidden until Update sees their count reach
 * m_FlowerShowNum and calls Show, and each counter calls ClearFlowerItem through Inst when it
 * removes itself.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class InGameFlowerPanel : GameNetBehaviour
{
    public int m_ListCount = 3;
    public GameObject m_FlowerItem;
    public int m_FlowerShowNum = 5;

    public static InGameFlowerPanel Inst;
    
    List<GameObject> m_Flowers = new List<GameObject>();

    Dictionary<uint, GameObject> flowerDict = new Dictionary<uint, GameObject>();

    void Start()
    {
        // Counters call back through this static field when they remove themselves.
        Inst = this;
        this.m_FlowerItem.SetActive(false);
    }


    void Update()
    {
        if (m_Flowers.Count > 0)
        {
            for (int i = 0; i < m_Flowers.Count; i++)
            {
                var item = m_Flowers[i];
                if (item != null)
                {
                    var flowerItem = item.GetComponent<InGameFlowerItem>();
                    if (flowerItem.m_Num >= m_FlowerShowNum)
                    {
                        flowerItem.Show();
                    }
                }
            }
        }
    }

    public override void OnRpcWitnessWords(GameMessages.RpcWitnessWords msg)
    {
        if (msg.wordID == 0)
        {
            if (this.FindSender(msg.id))
            {
                this.flowerDict[msg.id].GetComponent<InGameFlowerItem>().AddNum();
            }
            else
            {
                if (m_Flowers.Count >= m_ListCount)        // flower满了
                {
                    var item = m_Flowers[0];
                    if (item != null)
                    {
                        // RemoveSelf calls ClearFlowerItem, which drops the entry from both
                        // collections before the new counter is added.
                        item.GetComponent<InGameFlowerItem>().RemoveSelf();
                    }
                    else
                    {
                        this.m_Flowers.RemoveAt(0);
                    }
                }

                var newFlower = GameObject.Instantiate(m_FlowerItem);
                // Every new counter starts at 1, so with m_FlowerShowNum 5 it first appears on the
                // sender's fifth flower.
                newFlower.GetComponent<InGameFlowerItem>().InitData(msg.id, msg.name, 1);
                newFlower.transform.SetParent(this.transform, false);

                flowerDict[msg.id] = newFlower;

                m_Flowers.Add(newFlower);
            }
        }
    }


    public void ClearFlowerItem(uint id)
    {
        for (int i = 0; i < m_Flowers.Count; i++)
        {
            var flower = m_Flowers[i];
            if (flower.GetComponent<InGameFlowerItem>().m_ID == id)
            {
                // Only the first entry with a matching id is removed.
                this.m_Flowers.RemoveAt(i);
                break;
            }
        }

        if (this.flowerDict.ContainsKey(id))
        {
            this.flowerDict.Remove(id);
        }
    }

    bool FindSender(uint id)
    {
        return this.flowerDict.ContainsKey(id);
    }
}
