/*
 * Represents a project resource as a content hash plus a project-relative path, both required
 * data-contract members whose private setters leave the constructor as the only place they are
 * assigned.
 */
using core.util;
using System.Runtime.Serialization;

namespace core.project
{
  [DataContract(Namespace = "braralio")]
  public partial class Resource
  {
    #region hash
    private string _hash;
    [DataMember(Name = "Hash", IsRequired = true)]
    public string Hash { get { return _hash; } private set { _hash = value; } }
    #endregion

    #region resource_path
    private string _project_rel_path;
    [DataMember(Name = "RelativePath", IsRequired = true)]
    public string projectRelPath { get { return _project_rel_path; } private set { _project_rel_path = value; } }
    #endregion

    #region methods
    public Resource(string hash, string projectRelPath)
    {
      Hash = hash;
      this.projectRelPath = projectRelPath;
    }

    /// <summary>
    /// Returns a separate Resource carrying the same hash and path values.
    /// </summary>
    public Resource clone()
    {
      return new Resource(Hash, projectRelPath);
    }
    #endregion
  }
}
