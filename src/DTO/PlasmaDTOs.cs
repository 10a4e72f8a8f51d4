using System;
using CALNELIA.Utility.Enum;

namespace CALNELIA.DTO.Plasma.PersonalInfo
{
    /// <summary>居住证 (residence permit) of an archive.</summary>
    public class ResidenceDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string ResidencePermitNum { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Township { get; set; }
        public string Village { get; set; }
        public string ResidencePhoto { get; set; }
        public DateTime ExpiredDate { get; set; }
        public string ResidenceFront { get; set; }
        public string ResidenceBack { get; set; }
        public string AuthorityOrg { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Creator { get; set; }
        public string CreatedOrgId { get; set; }
        public string CreatedOrg { get; set; }
        public AvailableOrNotEnum StatusEnum { get; set; }
        public DateTime Updated { get; set; }
    }
}

namespace CALNELIA.DTO.Plasma.Vaccine
{
    public class VaccineDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}

namespace CALNELIA.DTO.Plasma
{
    public class StationInfoDTO
    {
        public Guid Id { get; set; }
        public string StationName { get; set; }
    }

    public class RegistrationDTO
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string SupplyNum { get; set; }
        public DateTime DateCollected { get; set; }
        public TestValidationResultEnum XRayResult { get; set; }
        public TestValidationResultEnum MedicalHistoryResult { get; set; }
        public TestValidationResultEnum ExamResult { get; set; }
        public TestValidationResultEnum BloodTestResult { get; set; }
        public Guid? ExamResultId { get; set; }
        public Guid? BloodTestResultId { get; set; }
    }
}
