/*
 * Row types for four ServiceDesk tables. Each is built from a DataRow by column name, and its
 * Fields lists the columns it reads. Text columns are read with "as string", so DBNull or a value
 * of another type becomes null. The constructors without arguments leave every property null.
 */
using System;
using System.Data;

namespace SD.Components.DB
{
    /// <summary>One row of ServiceDeskBlackList: a mail domain whose messages are not taken in.</summary>
    [Serializable]
    public class BlackListSearchResult
    {
        /// <summary>
        /// These are the two columns the row constructor reads. This class has no constructor
        /// without arguments, so it can be built only from a row.
        /// </summary>
        public static readonly string[] Fields = { "ServiceDeskBlackList_id", "Domain" };

        public BlackListSearchResult(DataRow row)
        {
            // The id is read as text; a value of any other type ends up as null.
            ServiceDeskBlackList_id = row["ServiceDeskBlackList_id"] as string;
            Domain = row["Domain"] as string;
        }

        public string ServiceDeskBlackList_id { get; set; }
        public string Domain { get; set; }

        public override string ToString()
        {
            return Domain;
        }
    }

    /// <summary>One row of ServiceDeskRoutingRules: the queue incidents of a category go to.</summary>
    [Serializable]
    public class GetRoutingRulesResult
    {
        /// <summary>
        /// The columns the row constructor reads, which are the rule id, the category and the
        /// queue.
        /// </summary>
        public static readonly string[] Fields = { "ServiceDeskRoutingRulesId", "CategoryName", "QueueName" };

        public GetRoutingRulesResult()
        {
        }

        /// <summary>
        /// Each column must be present in the row; a DBNull value gives null.
        /// </summary>
        public GetRoutingRulesResult(DataRow row)
        {
            ServiceDeskRoutingRulesId = row["ServiceDeskRoutingRulesId"] as string;
            CategoryName = row["CategoryName"] as string;
            QueueName = row["QueueName"] as string;
        }

        public string ServiceDeskRoutingRulesId { get; set; }
        public string CategoryName { get; set; }
        public string QueueName { get; set; }

        public override string ToString()
        {
            // For example, category "Network" and queue "Second line" give "Network -> Second
            // line".
            return CategoryName + " -> " + QueueName;
        }
    }

    /// <summary>One row of ServiceDeskCategoryMapping: an outside category name and the ServiceDesk category it stands for.</summary>
    [Serializable]
    public class CategoryMappingResult
    {
        /// <summary>
        /// The mapping id, the outside category name and the ServiceDesk category it maps to.
        /// </summary>
        public static readonly string[] Fields = { "ServiceDeskCategoryMapping_id", "CategoryName", "ServiceDeskCategory" };

        public CategoryMappingResult()
        {
        }

        public CategoryMappingResult(DataRow row)
        {
            // Read as text like the other columns; a DBNull or non-string value gives null.
            ServiceDeskCategoryMapping_id = row["ServiceDeskCategoryMapping_id"] as string;
            CategoryName = row["CategoryName"] as string;
            ServiceDeskCategory = row["ServiceDeskCategory"] as string;
        }

        public string ServiceDeskCategoryMapping_id { get; set; }
        public string CategoryName { get; set; }
        public string ServiceDeskCategory { get; set; }

        public override string ToString()
        {
            // For example, "Printers = Hardware".
            return CategoryName + " = " + ServiceDeskCategory;
        }
    }

    /// <summary>One row of ServiceDeskIncidentTemplate.</summary>
    [Serializable]
    public class IncidentTemplateResult
    {
        /// <summary>
        /// Only the id column is listed, and only it is read.
        /// </summary>
        public static readonly string[] Fields = { "ServiceDeskIncidentTemplate_id" };

        public IncidentTemplateResult()
        {
        }

        public IncidentTemplateResult(DataRow row)
        {
            // A DBNull or non-string id gives null.
            ServiceDeskIncidentTemplate_id = row["ServiceDeskIncidentTemplate_id"] as string;
        }

        public string ServiceDeskIncidentTemplate_id { get; set; }
    }
}
