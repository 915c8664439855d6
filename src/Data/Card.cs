/*
 * Card is the root of one contact record. Its constructor builds every section: Main, two Access
 * blocks, Meet, Other, Sync, and the Front and Back images. It also starts every string at empty,
 * so code reading a new card never meets a null section. The section properties have private
 * setters, so callers fill a card by changing the fields of these instances rather than replacing
 * them. GoogleNatives also starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace WifiSync.Data
{
    public class Card
    {
        public Card()
        {
            this.Main  = new Main();
            this.AccessA = new Access();
            this.AccessB = new Access();
            this.Meet   = new Meet();
            this.Other  = new Other();
            this.Sync   = new Sync();

            this.ImageCompress = false;
            this.ImageType = 0;
            this.RecSide = 0;
            this.RecLanguage = 0;

            this.RcgData = "";
            this.Front   = new Image();
            this.Back    = new Image();

            // Starts empty rather than null, so callers can add to it or iterate it right away.
            this.GoogleNatives = new List<GoogleNative>();
        }

        /* node */
        public Main Main   { get; private set; }
        /// <summary>
        /// Like Main, each section property has a private setter, so the instance made in the
        /// constructor stays for the card's lifetime while its fields remain writable.
        /// </summary>
        public Access AccessA  { get; private set; }
        public Access AccessB  { get; private set; }
        public Meet Meet   { get; private set; }
        public Other Other  { get; private set; }
        public Data.Image Front  { get; private set; }
        public Data.Image Back   { get; private set; }
        public string RcgData     { get; set; }

        /* line */
        public bool ImageCompress { get; set; }
        public int ImageType { get; set; }
        public int RecSide { get; set; }

        public int RecLanguage { get; set; }

        /* sync */
        public virtual Sync Sync   { get; private set; }

        /* google native */
        public List<GoogleNative> GoogleNatives { get; private set; }
    }

    /// <summary>
    /// Holds one side's image as a string in Data plus an integer Deg, starting at empty and 0;
    /// Card keeps one for Front and one for Back.
    /// </summary>
    public class Image
    {
        public Image()
        {
            this.Data = "";
            this.Deg = 0;
        }

        public string Data { get; set; }
        public int Deg { get; set; }
    }

    /// <summary>
    /// Every string here starts empty except DisplayName and DisplayCompany, which the constructor
    /// does not set and so start as null.
    /// </summary>
    public class Sync
    {
        public Sync()
        {
            this.ContactID = "";
            this.Etag = "";
            this.Trash = false;
            // The default LastModified is the Unix epoch in UTC.
            this.LastModified = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            this.Id = 0;
            this.FrontAlbumId = "";
            this.BackAlbumId = "";

            this.FrontImageId = "";
            this.BackImageId = "";

            this.FrontFileId = "";
            this.BackFileId  = "";

            this.FrontModifiedFlag = false;
            this.BackModifiedFlag = false;
            this.ModifiedFlag = false;
            this.Deleted = false;
            // A fresh Sync starts with SyncOperation.No, with Trash, Deleted, Finished and every
            // modified flag false.
            this.SyncOperation = SyncOperation.No;

            this.FrontImageURL = "";
            this.BackImageURL = "";

            this.Finished = false;
        }
        /* NODE */
        public string ContactID         { get; set; }
        public string Etag { get; set; }
        public bool Trash { get; set; }
        public DateTime LastModified    { get; set; }

        /* LINE */
        public string FrontAlbumId      { get; set; }
        public string BackAlbumId       { get; set; }

        public string FrontImageId      { get; set; }
        public string BackImageId       { get; set; }

        public string FrontFileId       { get; set; }
        public string BackFileId        { get; set; }

        /* LOCAL */
        public int Id                   { get; set; }
        public bool FrontModifiedFlag   { get; set; }
        public bool BackModifiedFlag    { get; set; }
        public bool ModifiedFlag        { get; set; }
        public bool Deleted             { get; set; }
        public SyncOperation SyncOperation { get; set; }
        public string FrontImageURL     { get; set; }
        public string BackImageURL      { get; set; }

        public string DisplayName { get; set; }
        public string DisplayCompany { get; set; }
        public bool Finished { get; set; }
    }
}
