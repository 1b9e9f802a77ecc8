/*
 * Plans a batch production of several equipments at once without touching stock. TakeEquipment
 * records each equipment and merges its per-unit input costs into one combined rate per resource.
 * CondiProduce then grants as many units of the whole set as the scarcest input allows, reserves
 * those inputs in condiConsumedCount and adds the units to every taken equipment.
 * CondiCanProducedCount reads the same limit, and Reset clears both lists before a new plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
/// <summary>
/// 批量生产装备计算器
/// </summary>
public class CondiEquipmentProducer
{
    private List<EquipmentToEquipmentCount> condiEquipmentList = new List<EquipmentToEquipmentCount>();
    private List<ResourceToResourceRate> consumingResourceList = new List<ResourceToResourceRate>();
    /// <summary>
    /// 装备ID与当前要给生产装备数量的KV
    /// </summary>
    private class EquipmentToEquipmentCount {
        public ResourceId equipmentId;
        public int condiProducedCount;
        public int ownedCount;
        /// <summary>
        /// Owned count plus planned count, that is, the total after the planned batch.
        /// </summary>
        public int CondiCount {
            get
            {
                return this.condiProducedCount + this.ownedCount;
            }
        }
    }
    /// <summary>
    /// 当前批量生产装备可以生产装备数量
    /// </summary>
    public int CondiCanProducedCount {
        get {
            // How many more the resources left allow, by the rule that caps CondiProduce; nothing is
            // reserved, and it is 0 while nothing is taken.
            int count = consumingResourceList.Count > 0 ? int.MaxValue : 0;
            for (int i = 0; i < consumingResourceList.Count; i++)
            {
                count = Math.Min(count, (GameSystem.Resources[consumingResourceList[i].resourceId].ResourceCount - consumingResourceList[i].condiConsumedCount) / consumingResourceList[i].rate);
            }
            return count;
        }
    }
    /// <summary>
    /// 当前批量生产装备对资源的消耗Rate列表
    /// </summary>
    public List<ResourceToResourceRate> ConsumingResourceList {
        get {
            return consumingResourceList;
        }
    }
    /// <summary>
    /// 重置所有状态
    /// </summary>
    public void Reset()
    {
        this.condiEquipmentList.Clear();
        this.consumingResourceList.Clear();
    }
    /// <summary>
    /// 添加要批量生产的装备
    /// </summary>
    /// <param name="equipment"></param>
    public void TakeEquipment(Resource equipment) {
        // Equipment with no input cost is ignored and never appears in the plan.
        if (equipment.ResourceData.ConsumeResourceList.Count <= 0) {
            return;
        }
        EquipmentToEquipmentCount equipmentCount = new EquipmentToEquipmentCount();
        equipmentCount.equipmentId = equipment.Id;
        equipmentCount.condiProducedCount = 0;
        equipmentCount.ownedCount = equipment.ResourceCount;
        // Taking the same equipment twice adds a second entry and adds its costs again.
        this.condiEquipmentList.Add(equipmentCount);
        for (int i = 0; i < equipment.ResourceData.ConsumeResourceList.Count; i++) {
            ResourceId resourceId = (ResourceId)equipment.ResourceData.ConsumeResourceList[i].d1;
            int rate = equipment.ResourceData.ConsumeResourceList[i].d2;
            bool hasFind = false;
            for (int j = 0; j < consumingResourceList.Count; j++)
            {
                if (resourceId == consumingResourceList[j].resourceId) {
                    // Costs are summed per resource, so one planned unit makes one of each taken
                    // equipment: if A needs 2 wood and B needs 3, wood's rate is 5.
                    consumingResourceList[j].rate += rate;
                    hasFind = true;
                    break;
                }
            }
            if (!hasFind) {
                ResourceToResourceRate newResourceRate = new ResourceToResourceRate();
                newResourceRate.rate = rate;
                newResourceRate.resourceId = resourceId;
                consumingResourceList.Add(newResourceRate);
            }
        }
    }
    /// <summary>
    /// 批量生产装备
    /// </summary>
    /// <param name="targetCount">目标需要生产的物品数量（预计）</param>
    /// <returns>实际生产的物品数量</returns>
    public int CondiProduce(int targetCount) {
        // With no inputs taken, the loops are skipped and the target comes back unchanged.
        int actualCount = targetCount;
        for (int i = 0; i < consumingResourceList.Count; i++)
        {
            // Integer division floors the units this resource still allows. With 23 wood, 0
            // reserved and a rate of 5, the result is 4, so a target of 10 becomes 4 and reserves
            // 20 wood; the next call then gets 0.
            int condiCount = (GameSystem.Resources[consumingResourceList[i].resourceId].ResourceCount - consumingResourceList[i].condiConsumedCount) / consumingResourceList[i].rate;
            if (condiCount < actualCount) {
                actualCount = condiCount;
            }
        }
        for (int i = 0; i < consumingResourceList.Count; i++)
        {
            // Reservations build up across calls, so successive batches draw on the same stock.
            consumingResourceList[i].condiConsumedCount += actualCount * consumingResourceList[i].rate;
        }
        for (int i = 0; i < condiEquipmentList.Count; i++)
        {
            condiEquipmentList[i].condiProducedCount += actualCount;
        }
        return actualCount;
    }


    /// <summary>
    /// 资源ID与消费比例的KV
    /// </summary>
    public class ResourceToResourceRate {
        public ResourceId resourceId;
        public int rate;
        /// <summary>
        /// Amount already reserved by earlier CondiProduce calls; Reset discards it along with the
        /// list.
        /// </summary>
        public int condiConsumedCount;
    }
}
