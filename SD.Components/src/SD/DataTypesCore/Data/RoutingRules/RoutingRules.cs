using System;
using LogicBase.Core.Messaging.Implementations;

namespace SD.DataTypesCore.Data.RoutingRules
{
    /// <summary>A routing rule: incidents of the category go to the queue; one row of ServiceDeskRoutingRules.</summary>
    [Serializable]
    [RelationalTable("ServiceDeskRoutingRules", "ServiceDeskRoutingRulesId")]
    public class RoutingRulesORM : AbstractRelationalMappingObject
    {
        [RelationalColumn("CategoryName")]
        public string CategoryName { get; set; }

        [RelationalColumn("QueueName")]
        public string QueueName { get; set; }
    }

    /// <summary>An outside category name and the ServiceDesk category it stands for; one row of ServiceDeskCategoryMapping.</summary>
    [Serializable]
    [RelationalTable("ServiceDeskCategoryMapping", "ServiceDeskCategoryMapping_id")]
    public class CategoryMappingORM : AbstractRelationalMappingObject
    {
        [RelationalColumn("CategoryName")]
        public string CategoryName { get; set; }

        [RelationalColumn("ServiceDeskCategory")]
        public string ServiceDeskCategory { get; set; }
    }
}
