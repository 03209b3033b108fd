// Turns image files into one A4 PDF, renders that PDF's pages to PNG and writes all of it to a folder.
// Usage: dotnet run --project example -- <output folder> <image.png|jpg> [more images]
using obletec.Pdf.Common;
using ImageJob = obletec.Pdf.DataObjects.ImageToPdf.JobOptions;
using PageJob = obletec.Pdf.DataObjects.PdfToImage.JobOptions;

if (args.Length < 2)
{
    Console.WriteLine("Usage: example <output folder> <image.png|jpg> [more images]");
    return 0;
}

var folder = Directory.CreateDirectory(args[0]).FullName;
var images = args.Skip(1).Select(path => new obletec.WebApi.BaseModel.Common.v2.File { Data = File.ReadAllBytes(path) }).ToList();
var pdfResult = await new ImageToPdfService(new ImageJob { Files = images, Size = obletec.Pdf.Model.Enums.ImagetoPDF.PDFPageSize.A4 }).StartConvertionAsync();
if (pdfResult.ExceptionMessage != null)
{
    Console.WriteLine(pdfResult.ExceptionMessage);
    return 1;
}
var pdfPath = Path.Combine(folder, "images.pdf");
File.WriteAllBytes(pdfPath, pdfResult.File.Data);
Console.WriteLine(pdfPath);

var pngResult = await new PdfToImageService(new PageJob { FileBytes = pdfResult.File.Data }).StartConvertionAsync();
if (pngResult.ExceptionMessage != null)
{
    Console.WriteLine(pngResult.ExceptionMessage);
    return 1;
}
for (var i = 0; i < pngResult.Files.Count; i++)
{
    var pngPath = Path.Combine(folder, $"page-{i + 1}.png");
    File.WriteAllBytes(pngPath, pngResult.Files[i].Data);
    Console.WriteLine(pngPath);
}
return 0;
