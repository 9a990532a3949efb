/*
 * Names inter-process messages as enum values; several members are pinned to fixed numbers and the
 * ones after each pinned member count up from it.
 */
using UnityEngine;

public enum IpcMessage {
  quit, On2DSceneReady, On2DSceneUnloaded,
  StartLkgApp,
  QuitLkgApp, OnLkgQuit, OnLkgReady,
  LoadCharacter, OnLkgLoadCharacterReady, OnLkgUnloadCharacter,
  ConnectFailed, ResumeConversation, PauseConversation, OnInactivityTimeOut, UserUsageUpdated, OnUsageExceeded, OnRentadexAuthError, OnMicrophoneChanged, OnDisconnect,

  /// <summary>
  /// Numbering jumps to 98 here, leaving a gap after OnDisconnect.
  /// </summary>
  OnLogout = 98, OnEscapePressed = 99, AlwaysListeningOn = 100, AlwaysListeningOff = 101,
  ResetChat = 102,

  /// <summary>
  /// ExitRentadex is 103, so CharacterStarted through UnloadCharacter are 104 to 107; InternetError
  /// restarts at 198 and ErrorPopUp is 199.
  /// </summary>
  ExitRentadex = 103, CharacterStarted, CharacterListening, CharacterTalking, UnloadCharacter, InternetError = 198, ErrorPopUp,
  LaunchCustomCharacter, LaunchCustomPagePopUp, EditCharacterPopUp,
  /// <summary>
  /// EditCharacter is pinned to 207, so 203 to 206 stay unused and the following members run up to
  /// CharacterDeleteFail at 223.
  /// </summary>
  EditCharacter = 207,
  DeleteCharacter, CreateCharacter, ExitCreation, ExitEdit, UpdateCharacterPopUp, UpdateCharacter,
  LaunchCustomPage,
  SetModelAndPersona, SetModelID,
  UserTierUpdated,

  CharacterCreateSuccess, CharacterCreateFail, CharacterUpdateSuccess, CharacterUpdateFail, CharacterDeleteSuccess, CharacterDeleteFail,
  /// <summary>
  /// The members after this one are 301 and 302.
  /// </summary>
  LaunchRPMAvatarCreator = 300,

  CharactersListChanged,
  InterruptSpeaking
}
