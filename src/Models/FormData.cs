/*
 * Binds a multipart form, where each FromForm name maps one form field onto its property. File
 * stays null when no file is posted, and ImageId falls back to 0 when its field is missing.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MelsaNix.Models;

public partial class FormData
{
    [FromForm(Name = "file")]
    public IFormFile? File { get; set; }

    /// <summary>
    /// The "array" field arrives as a single string, not as a collection.
    /// </summary>
    [FromForm(Name = "array")]
    public string TagsArray { get; set; }

    [FromForm(Name = "category")]
    public string Category { get; set; } = default!;

    [FromForm(Name = "username")]
    public string Username { get; set; } = default!;

    [FromForm(Name = "filesize")]
    public string Filesize { get; set; } = default!;

    [FromForm(Name = "condition")]
    public string Condition { get; set; } = default!;

    [FromForm(Name = "imageid")]
    public int ImageId { get; set; }
}
