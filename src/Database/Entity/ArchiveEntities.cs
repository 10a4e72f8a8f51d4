/*
 * Entity classes for a donor's record. An Archive holds the station-side data and points by
 * PersonalInfoId to one PersonalInfo, which holds the identity-card data. That PersonalInfo owns a
 * collection of FingerPrint rows, each linked back by its own PersonalInfoId. RecentPhoto ties
 * images to an archive by ArchiveId, while FaceDiscernRecord ties a recognition score only to an
 * optional EventId. Report stands apart and holds stored SQL text with its display fields. None of
 * the classes checks its values, so the code that writes them must keep the links and flags
 * consistent.
 */
using System;
using System.Collections.Generic;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Database.Entity
{
    /// <summary>A donor's archive (浆员档案); the ID-card data is its PersonalInfo.</summary>
    public class Archive
    {
        public Guid Id { get; set; }
        public string ArchiveCode { get; set; }
        /// <summary>
        /// Foreign key of the linked PersonalInfo. It is assigned separately from the navigation
        /// below and nothing here syncs the two, so keep it equal to PersonalInfo.Id whenever both
        /// are set.
        /// </summary>
        public Guid PersonalInfoId { get; set; }
        /// <summary>
        /// Declared virtual so a derived proxy type can override it and load it on demand. On a
        /// newly built Archive it stays null until something assigns it.
        /// </summary>
        public virtual PersonalInfo PersonalInfo { get; set; }
        public string PlasmaCard { get; set; }
        public string CardSn { get; set; }
        /// <summary>
        /// Nullable, so an unknown blood type is stored as null. AreaType below is not nullable and
        /// falls back to its enum's zero value when never set.
        /// </summary>
        public BloodTypeEnum? BloodType { get; set; }
        public AreaTypeEnum AreaType { get; set; }
        public string Job { get; set; }
        public string Phone { get; set; }
        public string MobilePhone { get; set; }
        /// <summary>
        /// A plain int rather than an enum, the same type as Plasma.PlasmaType, so values can be
        /// copied between them unchanged.
        /// </summary>
        public int PlasmaType { get; set; }
        public int TemplatePlasmaType { get; set; }
        public int PlasmaTypeTestCount { get; set; }
        public bool IsRegular { get; set; }
        public int Times { get; set; }
        public int PreTimes { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// PreLastCollectDate below uses null for the same "not set" case.
        /// </summary>
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public string Creator { get; set; }
        public string Maintainer { get; set; }
        public string SecondMaintainer { get; set; }
        public ArchiveStatusEnum ArchiveStatus { get; set; }
        public PlasmaStatusEnum PlasmaStatus { get; set; }
        public DateTime Updated { get; set; }
        public DateTime? PreLastCollectDate { get; set; }
        /// <summary>
        /// Null means no current blood test is linked to the archive.
        /// </summary>
        public Guid? CurrentBloodTestId { get; set; }
        public string Remark { get; set; }
        public string ReactionBelongRangeRegion { get; set; }
        /// <summary>
        /// decimal keeps the fee exact in base ten: 0.1 + 0.2 gives exactly 0.3, which float or
        /// double would not.
        /// </summary>
        public decimal TransportFee { get; set; }
        public CardStatusEnum CardStatus { get; set; }
        public string AssociatedName { get; set; }
        public string Branch { get; set; }
        public string BranchCode { get; set; }
        /// <summary>
        /// These three fields are independent properties, so the status, the approval flag and the
        /// reason must be written together by the caller.
        /// </summary>
        public FingerValidEnum FingerValidStatus { get; set; }
        public bool FingerValidNeedApprove { get; set; }
        public string FingerValidReason { get; set; }
    }

    /// <summary>
    /// Identity-card data of one person, reached from an Archive through Archive.PersonalInfoId.
    /// IDPhoto and IDPhotoBase64 are separate strings with nothing here keeping them in step.
    /// </summary>
    public class PersonalInfo
    {
        public Guid Id { get; set; }
        public string IDNum { get; set; }
        public string IDType { get; set; }
        public string Name { get; set; }
        public string Race { get; set; }
        public GenderEnum Gender { get; set; }
        public MarriedEnum Married { get; set; }
        public DateTime Birthday { get; set; }
        public string Province { get; set; }
        public string County { get; set; }
        public string Zipcode { get; set; }
        public string IDAddress { get; set; }
        public string IDPhoto { get; set; }
        public string IDPhotoBase64 { get; set; }
        /// <summary>
        /// The expiry date is required, while the begin date below is nullable and may be absent.
        /// </summary>
        public DateTime IDExpireDate { get; set; }
        public DateTime? IdBeginDate { get; set; }
        public string Organization { get; set; }
        public DateTime Updated { get; set; }
        /// <summary>
        /// Starts as an empty List, so a new instance can be added to without a null check.
        /// </summary>
        public virtual ICollection<FingerPrint> FingerPrints { get; set; } = new List<FingerPrint>();
    }

    /// <summary>
    /// One stored fingerprint of a person, tied to a PersonalInfo by PersonalInfoId, with the print
    /// itself kept as a string in Value.
    /// </summary>
    public class FingerPrint
    {
        public Guid Id { get; set; }
        public Guid PersonalInfoId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string CreatorId { get; set; }
        public string CreatorName { get; set; }
        public DateTime Created { get; set; }
        public DateTime DateCollected { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>A photo of the donor taken at the station (近期照片), or an ID photo replaced later.</summary>
    public class RecentPhoto
    {
        public Guid Id { get; set; }
        public Guid ArchiveId { get; set; }
        public string IDPhoto { get; set; }
        public string IDPhotoBase64 { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// A Guid here, whereas Archive.Creator is a string, so the two cannot be compared
        /// directly.
        /// </summary>
        public Guid Creator { get; set; }
        public FaceRecordTypeEnum Type { get; set; }
    }

    /// <summary>A face-recognition result kept for an event (archive, registration, sample ...).</summary>
    public class FaceDiscernRecord
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable; null leaves the record tied to no event.
        /// </summary>
        public Guid? EventId { get; set; }
        /// <summary>
        /// Nullable, so "no score" (null) stays distinct from a score of 0.
        /// </summary>
        public double? Score { get; set; }
        public FacePictureTypeEnum FaceType { get; set; }
        public DateTime Created { get; set; }
        public Guid CreatorId { get; set; }
        public string ImgUrl { get; set; }
    }

    /// <summary>A report's SQL by key; placeholders like {plasmacard} are filled in by the caller.</summary>
    public class Report
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Nothing in this class forces Key to be unique, so a lookup by key may find more than one
        /// row.
        /// </summary>
        public string Key { get; set; }
        public string Title { get; set; }
        public string Group { get; set; }
        public int SortIndex { get; set; }
        /// <summary>
        /// Holds the statement text with its placeholders still unfilled.
        /// </summary>
        public string Sql { get; set; }
    }
}
