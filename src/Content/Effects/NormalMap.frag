// Pixel stage of the model effect: the model's texture lit by the ambient colour and one
// point light, with a specular highlight, and OutAlpha as alpha.
uniform vec4 NormalMap[18];
uniform sampler2D Texture;
varying vec3 viewPosition;
varying vec3 viewNormal;
varying vec3 viewLight;
varying vec2 texCoord;

void main()
{
    vec3 normal = normalize(viewNormal);
    vec3 toLight = normalize(viewLight - viewPosition);
    vec3 toEye = normalize(-viewPosition);
    vec3 halfway = normalize(toLight + toEye);

    float diffuse = max(dot(normal, toLight), 0.0);
    float specular = NormalMap[15].x * pow(max(dot(normal, halfway), 0.0), NormalMap[16].x);

    vec4 color = texture2D(Texture, texCoord);
    vec3 lit = color.rgb * (NormalMap[14].rgb + NormalMap[13].rgb * diffuse) + NormalMap[13].rgb * specular;
    float alpha = color.a * NormalMap[17].x;
    // The blend state expects colour premultiplied by alpha.
    gl_FragColor = vec4(lit * alpha, alpha);
}
