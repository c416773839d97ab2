using System;
using System.Collections;
using System.Collections.Generic;
using Connectivity.WebClient.Framework;
using Connectivity.Services.Document;
using Connectivity.Request.Foundation.Currency;

/// <summary>
/// Collects the file versions whose lifecycle info is consumable, one file at a time.
/// </summary>
public class FileRevisionFilter
{
    FileGateway m_fileGateway;
    public FileRevisionFilter(FileGateway fileGateway)
    {
        m_fileGateway = fileGateway;
    }

    #region Public Methods
    public List<FileVersion> FilterRevisionByReleasedLifeCycle(List<File> files)
    {
        //Perform file-by-file revision level criteria: take all revisions of each file,
        //then filter these revisions based on released lifeCycle only.
        //return a list of all revisions that are in Released lifeCycle
        List<FileVersion> result = new List<FileVersion>();
        foreach (File current in files)
        {
            result.AddRange(FilterInTheRevisionsForCurrentFile(current));
        }
        return result;
    }

    /// <summary>
    /// We cannot reuse the previous method, because we have to step back one level, 
    /// to the FileVersion.File, and call the rest of the file analysis using the File
    /// instead of FileVersion object.
    /// </summary>
    /// <param name="files"></param>
    /// <returns></returns>
    public List<FileVersion> FilterRevisionByReleasedLifeCycle(ArrayList files)
    {
        //Perform file-by-file revision level criteria: take all revisions of each file,
        //then filter these revisions based on released lifeCycle only.
        //return a list of all revisions that are in Released lifeCycle
        List<FileVersion> result = new List<FileVersion>();
        for (int i = 0; i < files.Count; i++)
        {
            File current = null;
            // Items that are neither File nor FileVersion leave current null, which fails in
            // FilterInTheRevisionsForCurrentFile.
            if (files[i] is File)
            {
                current = files[i] as File;
            }
            else if (files[i] is FileVersion)
            {
                current = (files[i] as FileVersion).File;
            }

            result.AddRange(FilterInTheRevisionsForCurrentFile(current));
        }

        return result;
    }
    #endregion

    /// <summary>
    /// This method determines if the file version with this iteration id is
    /// among the revisions of its file that are in the released lifeCycle.
    /// </summary>
    /// <param name="iterationId"></param>
    /// <returns></returns>
    public bool IsReleasedRevision(long iterationId)
    {
        // Membership is checked with List.Contains, so it relies on how FileVersion defines
        // equality.
        File originalFile = m_fileGateway.GetFileByVersionId(iterationId);
        List<File> wrapped_in_list = new List<File>();
        wrapped_in_list.Add(originalFile);
        return FilterRevisionByReleasedLifeCycle(wrapped_in_list).Contains(originalFile.FileVersion); 
    }

    /// <summary>
    /// As the name implies. it retrieves all revisions and filters them in, if
    /// they are in the "Released" file lifeCycle.
    /// </summary>
    /// <param name="current"></param>
    /// <returns></returns>
    private List<FileVersion> FilterInTheRevisionsForCurrentFile(File current)
    {
        List<FileVersion> result = new List<FileVersion>();
        // Cloaked files add nothing, so IsReleasedRevision returns false for them.
        if (!current.Cloaked)
        {
            List<FileVersion> fileRevisions = m_fileGateway.GetFileVersions(current);
            // Sorting relies on FileVersion implementing IComparable; the result keeps this sorted
            // order.
            fileRevisions.Sort();
            foreach (FileVersion iteration in fileRevisions)
            {
                //Filter down to only released state revisions
                if (((ILifecycleInfo)iteration.LifecycleInfo).IsConsumable)
                {
                    result.Add(iteration);
                }
            }
        }
        return result;

    }
}
