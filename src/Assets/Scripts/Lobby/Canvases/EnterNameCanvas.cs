/*
 * Lets the player choose a display name. Characters that are not allowed are stripped as the
 * player types. DisplaySetName shows the canvas filled with the login name, or with a generated
 * name when there is none. OnClickedSaveName sends the trimmed name to the meta server and locks
 * the field and the button while the request runs. SetNameCallback always makes the field editable
 * again. On failure it re-enables the button; otherwise it raises NameSet once, stores the name in
 * the login response and hides the canvas.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Assets.Scripts.Networking.Meta;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Assets.Scripts.Lobby
{
  public class EnterNameCanvas : MonoBehaviour
  {
    [SerializeField][SuppressMessage("ReSharper", "InconsistentNaming")]
    private InputField _nameInputField;
    [SerializeField][SuppressMessage("ReSharper", "InconsistentNaming")]
    private Button _confirmButton;

    /// <summary>
    /// Matches runs of characters that are not letters, decimal digits, whitespace, punctuation or
    /// math symbols. For example, the star in "Bob★1" is removed, leaving "Bob1".
    /// </summary>
    private readonly Regex _nameRegex = new Regex(@"[^\p{L}\p{Nd}\s\p{P}\p{Sm}]+");

    public event Action NameSet;

    private void Awake()
    {
      _nameInputField.shouldHideMobileInput = true;
      _nameInputField.onValueChanged.AddListener(OnNameChanged);
    }

    private void OnDestroy()
    {
      NameSet = null;
    }
    
    private void OnNameChanged(string newName)
    {
      _nameInputField.text = _nameRegex.Replace(newName, String.Empty);
    }
    
    public void DisplaySetName()
    {
      gameObject.SetActive(true);

      // Re-enables a button that an earlier save left disabled.
      SetButtonInteractability(true);

      if (string.IsNullOrEmpty(MetaServerWrapper.LoginResponse.Name))
      {
        GenerateRandomName();
      }
      else
      {
        _nameInputField.text = MetaServerWrapper.LoginResponse.Name;
      }
    }

    public void GenerateRandomName()
    {
      _nameInputField.text = UniqueNameGenerator.GeneratePlayerName();
    }
    
    public void OnClickedSaveName()
    {
      var validName = _nameInputField.text.Trim();

      // Trimmed names under three characters, such as "  ab ", are ignored with no message.
      if (validName.Length < 3)
      {
        return;
      }

      _nameInputField.readOnly = true;

      SetButtonInteractability(false);
      
      MetaServerWrapper.SetName(validName, SetNameCallback);
    }

    private void SetButtonInteractability(bool isInteractable)
    {
      _confirmButton.interactable = isInteractable;
    }
    
    private void SetNameCallback(MideRel.ServerComms.GameServerComms.Response<Networking.Meta.Responses.BaseResponse> response)
    {
      _nameInputField.readOnly = false;

      if (!response.IsOk || !response.ResponseData.IsOk)
      {
        Debug.LogError(response.ToString());
      
        // An AlreadyHasName failure is handled like success and falls through to close the canvas.
        if (response.ResponseData.StatusCode != Networking.Meta.Types.StatusCodeType.AlreadyHasName)
        {
          SetButtonInteractability(true);
          return;
        }
      }
    
      NameSet.SafeInvoke();
      NameSet = null;

      MetaServerWrapper.LoginResponse.Name = _nameInputField.text.Trim();
      
      gameObject.SetActive(false);
    }
  }
}
