// Plays the part of the CMS that hosts the manifest service: saves each editor form given as a
// JSON file, then prints each saved domain's form as loaded back and its public manifest JSON.
// Usage: dotnet run --project example -- <icons folder> <form.json> [<form.json> ...]
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using QuaraNo.Cms;
using QuaraNo.Cms.Domain;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Manifest.Common;
using QuaraNo.Cms.Media;
using QuaraNo.Common;

var applicationInfo = new ApplicationInfo(Path.GetFullPath("public"));
var service = new CmsDomainManifestService(new CmsKeyValueStoreHelper(), new MediaHelper(applicationInfo), NullLogger<CmsDomainManifestService>.Instance, new CmsDomainIconService(args[0]));
var saved = new List<uint>();

foreach (var file in args.Skip(1))
{
    var form = JsonConvert.DeserializeObject<ManifestViewModel>(File.ReadAllText(file));
    // Validated as MVC model binding would, by the form's [Required] members.
    var errors = new List<ValidationResult>();
    if (!Validator.TryValidateObject(form, new ValidationContext(form), errors, true))
    {
        errors.ForEach(error => Console.WriteLine($"{file}: {string.Join(", ", error.MemberNames)}: {error.ErrorMessage} Not saved."));
        continue;
    }

    service.SaveManifest(RequestContext(form.FkDomain.Value), form);
    saved.Add(form.FkDomain.Value);
}

foreach (var fkDomain in saved.Distinct())
{
    var requestContext = RequestContext(fkDomain);
    Console.WriteLine($"Domain {fkDomain} form: {JsonConvert.SerializeObject(service.GetManifest(requestContext), new StringEnumConverter())}");
    Console.WriteLine($"Domain {fkDomain} manifest: {service.GetManifestJson(requestContext)}");
}

CmsRequestContext RequestContext(uint fkDomain)
{
    return new CmsRequestContext(new DefaultHttpContext(), new DomainEntity { Id = fkDomain }, applicationInfo);
}
