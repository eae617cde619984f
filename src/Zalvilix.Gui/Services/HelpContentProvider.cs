/*
 * Supplies the help screen's sections as a map from section title to body text. Only the last
 * section carries a link label and URL.
 */
using Zalvilix.Gui.ViewModels;

namespace Zalvilix.Gui.Services;

/// <summary>
/// Holds no state and takes no user input; every section body is fixed text, with paragraphs
/// separated by \n\n in the regular literals.
/// </summary>
public sealed class HelpContentProvider
{
    /// <summary>
    /// Builds a fresh dictionary on each call, keyed with ordinal comparison, so a lookup must
    /// match a section title exactly. The last entry uses a raw string literal, whose indentation
    /// up to the closing quotes is stripped so its lines start at column zero. It is also the only
    /// entry passing a link label and URL; the others rely on the record's null defaults.
    /// </summary>
    public IReadOnlyDictionary<string, HelpSectionContent> GetSections()
        => new Dictionary<string, HelpSectionContent>(StringComparer.Ordinal)
        {
            ["基本操作"] = new("対象ファイルまたはフォルダを追加し、出力先を指定してから実行してください。\n\n実行が完了すると、結果ダイアログに要約を表示します。失敗や一部失敗があった場合は、ログ領域が自動で開きます。"),
            ["暗号化"] = new("暗号化タブでは、パスワード入力と保護方式を設定できます。\n\nフォルダを含む場合は ZIP 圧縮後に暗号化されます。高セキュリティモードでは、鍵ファイルの保存先も指定してください。"),
            ["復号"] = new("復号タブでは、選択した .enc ファイルのヘッダを読み取り、必要な入力欄を切り替えます。\n\n高セキュリティモードのファイルでは、パスワードに加えて対応する .enckey ファイルが必要です。"),
            ["圧縮"] = new("圧縮タブは ZIP 形式のみ対応しています。\n\n複数ファイルやフォルダもまとめて圧縮でき、フォルダ構造は保持されます。"),
            ["解凍"] = new("解凍タブでは ZIP ファイルを指定した出力先へ展開します。\n\n出力名ルールと上書き方針は設定画面から変更できます。"),
            ["高セキュリティモード"] = new("高セキュリティモードでは、パスワードに加えて専用の鍵ファイルが必要です。\n\n鍵ファイルを紛失すると復号できないため、暗号化済みファイルとは別の安全な場所へ保管してください。"),
            ["鍵ファイル"] = new(".enckey は復号に必要な専用ファイルです。\n\n別のファイルに対応する鍵ファイルを指定すると復号できません。バックアップを作成し、共有時は取り扱いに注意してください。"),
            ["よくある失敗と対処"] = new("- 復号に失敗しました。パスワードまたは鍵ファイルを確認してください。\n- 出力先へ書き込めません。保存先フォルダの権限と空き容量を確認してください。\n- 形式を判定できませんでした。対象が JALVELIA の .enc / .enckey か確認してください。\n- 上書き確認で停止しました。設定の上書き方針を見直してください。"),
            ["CLI"] = new("""
                CLI でも GUI と同じコアを利用できます。

                簡単な使用例:
                JALVELIA.Cli.exe encrypt --input sample.txt --output out --password-env JALVELIA_PW
                JALVELIA.Cli.exe decrypt --input sample.txt.enc --output restored --password-env JALVELIA_PW
                JALVELIA.Cli.exe protect --input docs --output secured --mode password-key --generate-key-file --password-env JALVELIA_PW

                主なパラメータ:
                - --input <PATH> 対象ファイルまたはフォルダ
                - --output <PATH> 出力先
                - --password-env <ENV> パスワードを環境変数から取得
                - --password-stdin 標準入力からパスワードを取得
                - --key-file <PATH> 復号時に鍵ファイルを指定
                - --mode password|password-key 保護方式
                - --generate-key-file 鍵ファイルを生成
                - --overwrite ask|skip|replace 上書き方針
                - --name-mode restore-original|suffix|suffix-timestamp 出力名ルール

                インストーラー版では CLI は通常、インストール先の cli フォルダに配置されます。

                詳細なパラメータ説明と最新の CLI ヘルプは公式サイトを参照してください。
                """, "CLI ヘルプページを開く", "https://product-help.example/clihelp/"),
        };
}

/// <summary>
/// LinkLabel and LinkUrl are null for a section without a link.
/// </summary>
public sealed record HelpSectionContent(string Body, string? LinkLabel = null, string? LinkUrl = null);
