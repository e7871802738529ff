/*
 * UsageDataDimension names the keys of a usage-data record: device identity fields first, then
 * data sets, each followed by a _sha1 companion.
 */
using Newtonsoft.Json;

namespace IXVEVO.UsageTracking
{
    public enum UsageDataDimension
    {
        schema,
        dev_biid,
        dev_uuid,
        dev_serialnumber,
        dev_modelname,
        dev_fwrev,
        dev_productnumber,
        /// <summary>
        /// From here on the members form five pairs, each data set directly followed by its _sha1
        /// counterpart.
        /// </summary>
        dev_ledm_productconfigdyn,
        dev_ledm_productconfigdyn_sha1,
        dev_ledm_consumableconfigdyn,
        dev_ledm_consumableconfigdyn_sha1,
        dev_ledm_productusagedyn,
        dev_ledm_productusagedyn_sha1,
        dev_ledm_productlogsdyn,
        dev_ledm_productlogsdyn_sha1,
        dev_ledm_usagedatacollectionsetting,
        dev_ledm_usagedatacollectionsetting_sha1,
    }
}
