/*
 * Data shapes for the microplate reader client. These cover the samples it lists with their donor
 * fields, the material goods names for each test item, and a reader run. The run owns its well
 * rows through MicroplateDataDetails, and each row points back through MicroplateDataId.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Microplate
{
    /// <summary>A sample as the microplate (lab) client lists it, with its donor; ErrorMsg tells why it can't be had.</summary>
    public class MicroplateArchiveDTO
    {
        public Guid SampleId { get; set; }
        public string SupplyNum { get; set; }
        public string SampleNum { get; set; }
        public SampleTypeEnum SampleType { get; set; }
        public SampleTestTypeEnum SampleTestType { get; set; }
        public SampleSourceTypeEnum SampleSourceType { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string PlasmaCard { get; set; }
        public GenderEnum Gender { get; set; }
        public BloodTypeEnum BloodType { get; set; }
        public PlasmaTypeShortNameEnum RegisterType { get; set; }
        public string ErrorMsg { get; set; }
    }

    /// <summary>The goods names of the test items' materials.</summary>
    public class MicroplateBatchDTO
    {
        /// <summary>
        /// There is one goods name per test item, and the prefixes match the items of
        /// BloodTestResultDTO and BloodTestConsumablesDTO: HB, ALT, HBsAg, HCVAb, TP, PRO, HIVAb
        /// and Syhilisc for syphilis.
        /// </summary>
        public string HBMaterialName { get; set; }
        public string ALTMaterialName { get; set; }
        public string HBsAgMaterialName { get; set; }
        public string HCVAbMaterialName { get; set; }
        public string TPMaterialName { get; set; }
        public string PROMaterialName { get; set; }
        public string HIVAbMaterialName { get; set; }
        public string SyhiliscMaterialName { get; set; }
    }

    /// <summary>A microplate reader's run (酶标板) and its wells.</summary>
    public class MicroplateDataDTO
    {
        public Guid Id { get; set; }
        public string Doctor { get; set; }
        public string Auditor { get; set; }
        public DateTime CheckDate { get; set; }
        public string MachineName { get; set; }
        public string TestItem { get; set; }
        public int MeasureLen { get; set; }
        public int ReferLen { get; set; }
        public string ItemType { get; set; }
        public string Temperature { get; set; }
        /// <summary>
        /// The control, cut-off and gray-range values are kept as strings, as are temperature and
        /// humidity, so any arithmetic on them needs parsing first.
        /// </summary>
        public string BlankContrast { get; set; }
        public string NegativeContrast { get; set; }
        public string PositiveContrast { get; set; }
        public string PositiveMath { get; set; }
        public string CutOff { get; set; }
        public string GrayRange { get; set; }
        public string Humidity { get; set; }
        public string ReagentBatch { get; set; }
        public string ReagentProducer { get; set; }
        public string BoardNum { get; set; }
        /// <summary>
        /// ExpiredDate and Updated are nullable and stay null when not recorded, while CheckDate
        /// and Created are always set.
        /// </summary>
        public DateTime? ExpiredDate { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        /// <summary>
        /// These are the run's wells, and each detail's MicroplateDataId is expected to equal this
        /// run's Id.
        /// </summary>
        public IList<MicroplateDataDetailDTO> MicroplateDataDetails { get; set; }
    }

    public class MicroplateDataDetailDTO
    {
        public Guid Id { get; set; }
        public Guid MicroplateDataId { get; set; }
        /// <summary>
        /// ColNum and RowNum are strings, so sorting wells by them is textual, e.g. "10" sorts
        /// before "2", unless converted to numbers.
        /// </summary>
        public string ColNum { get; set; }
        public string RowNum { get; set; }
        public string Title { get; set; }
        public string MeasureLenResult { get; set; }
        public string ReferLenResult { get; set; }
        /// <summary>
        /// Result holds the well's verdict as text, beside the raw readings in MeasureLenResult and
        /// ReferLenResult.
        /// </summary>
        public string Result { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
    }
}
