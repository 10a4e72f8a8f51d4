using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Models
{
    /// <summary>Base of the API request models: the calling user's name.</summary>
    public class APIBaseModel
    {
        public string UserName { get; set; }
    }

    /// <summary>A blood sample asked for by the microplate reader, by supply number and test type.</summary>
    public class MicroplateBloodSampleModel : APIBaseModel
    {
        public string SupplyNum { get; set; }
        public SampleTestTypeEnum SampleTestType { get; set; }
    }
}

namespace CALNELIA.Web.Models
{
    /// <summary>A lab client's heartbeat; answered with itself.</summary>
    public class ClientHeartBeatModel
    {
    }

    public class MicroplateUserModel : APIBaseModel
    {
        public string Password { get; set; }
        public string Token { get; set; }
    }

    public class GetUserModel : APIBaseModel
    {
    }

    public class MicroplateArchiveModel : APIBaseModel
    {
        public string SampleNum { get; set; }
    }

    /// <summary>Lab tests sent by the microplate client, one a sample.</summary>
    public class MicroplateTestResultModel : APIBaseModel
    {
        public bool IsAllowOtherProject { get; set; }
        public List<Areas.BloodTest.Models.BloodTestResultModel> BloodTestResults { get; set; }
    }

    public class MicroplateBatchModel : APIBaseModel
    {
        public string RepositoryName { get; set; }
    }

    public class MicropalteAuditorModel : APIBaseModel
    {
        public string MicropalteAuditorName { get; set; }
    }
}
