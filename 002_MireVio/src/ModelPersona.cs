/*
 * Plain data holder that pairs a persona with the model, avatar and backdrop identifiers used to
 * load a character. The constructor copies each argument. docID defaults to -1, avatarUrl to
 * empty, and the model type to VRM. avatarSettings stays null unless one is given.
 */
using MireVio;

public class ModelPersona
{
    public string modelID;
    public string avatarID;
    public Persona persona;
    public string avatarUrl;
    public string backdropID;
    public MireVio.RentadexModelsReadResponseModel_type modelType;
    public int docID = -1;
    public AvatarSettings avatarSettings;

    public ModelPersona(string modelID, string avatarID, string backdropID, Persona persona, int docID = -1, string avatarUrl = "",
        MireVio.RentadexModelsReadResponseModel_type modelType = MireVio.RentadexModelsReadResponseModel_type.VRM,
        AvatarSettings avatarSettings = null)
    {
        this.modelID = modelID;
        this.persona = persona;
        this.backdropID = backdropID;
        this.docID = docID;
        this.avatarID = avatarID;
        this.avatarUrl = avatarUrl;
        this.modelType = modelType;
        if(avatarSettings != null)
        {
            this.avatarSettings = avatarSettings;
        }
    }
}
